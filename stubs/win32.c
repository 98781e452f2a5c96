/* Stand-in for Windows' kernel32.dll and user32.dll (the console window and GDI), for DORVAVO on Mono,
 * mapped in by DORVAVO.exe.config. The console is one X11 window on a TrueColor display: SetWindowPos
 * moves and sizes it, WriteConsoleOutputW draws each 8x12 px cell in the 16 console colours (a shade
 * character as that share of foreground over background), GetDC hands out a libgdiplus graphics for it. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <stdlib.h>

#define CELL_WIDTH 8
#define CELL_HEIGHT 12

typedef struct { uint16_t UnicodeChar; int16_t Attributes; } CHAR_INFO;
typedef struct { int16_t X, Y; } COORD;
typedef struct { int16_t Left, Top, Right, Bottom; } SMALL_RECT;

extern int GdipCreateFromXDrawable_linux(Drawable drawable, Display *display, void **graphics);

static const unsigned long consoleColors[16] = {
	0x000000, 0x000080, 0x008000, 0x008080, 0x800000, 0x800080, 0x808000, 0xc0c0c0,
	0x808080, 0x0000ff, 0x00ff00, 0x00ffff, 0xff0000, 0xff00ff, 0xffff00, 0xffffff
};

static Display *display;
static Window window;

void *GetConsoleWindow(void)
{
	if (!display) {
		display = XOpenDisplay(NULL);
		if (!display)
			return NULL;
		XSynchronize(display, True); /* what GDI+ draws shows at once */
		window = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 640, 480, 0, 0, 0);
		XStoreName(display, window, "DORVAVO");
		XMapWindow(display, window);
	}
	return (void *)window;
}

void *GetStdHandle(int stdHandle)
{
	return GetConsoleWindow();
}

void *SetWindowPos(void *hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int flags)
{
	XMoveResizeWindow(display, (Window)hWnd, x, y, cx, cy);
	return hWnd;
}

void *GetDC(void *hWnd)
{
	void *graphics = NULL;
	GdipCreateFromXDrawable_linux((Drawable)hWnd, display, &graphics);
	return graphics;
}

static unsigned long Shade(const CHAR_INFO *cell)
{
	int quarters;
	switch (cell->UnicodeChar) {
	case 0x2591: quarters = 1; break; /* light shade */
	case 0x2592: quarters = 2; break; /* medium shade */
	case 0x2593: quarters = 3; break; /* dark shade */
	case 0x2588: quarters = 4; break; /* full block */
	default: quarters = 0;
	}
	unsigned long fg = consoleColors[cell->Attributes & 0x0f], bg = consoleColors[(cell->Attributes >> 4) & 0x0f];
	unsigned long color = 0;
	for (int shift = 0; shift < 24; shift += 8) {
		long f = (fg >> shift) & 0xff, b = (bg >> shift) & 0xff;
		color |= (unsigned long)(b + (f - b) * quarters / 4) << shift;
	}
	return color;
}

int WriteConsoleOutputW(void *hConsoleOutput, const CHAR_INFO *buffer, COORD bufferSize, COORD bufferCoord, SMALL_RECT *writeRegion)
{
	int columns = writeRegion->Right - writeRegion->Left + 1, rows = writeRegion->Bottom - writeRegion->Top + 1;
	XImage *image = XCreateImage(display, DefaultVisual(display, DefaultScreen(display)), DefaultDepth(display, DefaultScreen(display)),
		ZPixmap, 0, malloc((size_t)columns * CELL_WIDTH * rows * CELL_HEIGHT * 4), columns * CELL_WIDTH, rows * CELL_HEIGHT, 32, 0);
	for (int row = 0; row < rows; ++row) {
		for (int column = 0; column < columns; ++column) {
			unsigned long color = Shade(&buffer[(bufferCoord.Y + row) * bufferSize.X + bufferCoord.X + column]);
			for (int y = 0; y < CELL_HEIGHT; ++y)
				for (int x = 0; x < CELL_WIDTH; ++x)
					XPutPixel(image, column * CELL_WIDTH + x, row * CELL_HEIGHT + y, color);
		}
	}
	XPutImage(display, (Window)hConsoleOutput, DefaultGC(display, DefaultScreen(display)), image, 0, 0,
		writeRegion->Left * CELL_WIDTH, writeRegion->Top * CELL_HEIGHT, columns * CELL_WIDTH, rows * CELL_HEIGHT);
	XDestroyImage(image);
	return 1;
}

/*
 * Picks the device that renders, console cells or bitmap; values index AllDevices().
 */
namespace DORVAVO
{
    enum RenderMode
    {
        ASCII,
        GDI
    }
}

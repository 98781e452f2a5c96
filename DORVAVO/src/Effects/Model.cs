/*
 * Holds a triangle mesh as vertex, per-face normal and per-face color arrays plus an index list
 * with three entries per triangle. Transform fills transformedPoints and transformedNormals from
 * the model-to-world and projection matrices, reusing its output arrays after the first call. Sort
 * reads those results, so it must run after Transform; it reorders faces by their nearest
 * transformed corner and keeps the per-face arrays aligned with the new triangle order.
 */
using System.Collections.Generic;
using System.Linq;

namespace DORVAVO.Effects {
    class Model {
        public Vector3[] points;
        public Vector3[] faceColors;
        public Vector3[] faceNormals;
        public int[] triangles;
        public Vector3[] transformedPoints;
        public Vector3[] transformedNormals;

        /// <summary>
        /// Integer division, so any indices beyond a multiple of 3 are ignored.
        /// </summary>
        public int triangleCount { get { return triangles.Length/3; } }

        public void Transform(double[] projectionMatrix, double[] model2WorldMatrix) {
            // Allocated once and reused on later calls, so its size is set by points.Length at the
            // first call.
            if(this.transformedPoints == null) {
                transformedPoints = new Vector3[points.Length];
            }

            for (int i = 0; i < points.Length; i++) {
                this.transformedPoints[i] = points[i].Transformed(model2WorldMatrix);
                // Vertices go to world space first, then through the projection; normals below use
                // RotationTransformed on the model-to-world matrix only and are not projected.
                this.transformedPoints[i] = transformedPoints[i].PerspectiveTransformed(projectionMatrix);
            }

            if (this.transformedNormals == null) {
                transformedNormals = new Vector3[faceNormals.Length];
            }

            for (int i = 0; i < faceNormals.Length; i++) {
                this.transformedNormals[i] = faceNormals[i].RotationTransformed(model2WorldMatrix);
            }
        }

        public void Sort() {
            List<int> sortedTriangles = new List<int>();

            List<Vector3> sortedDepths = new List<Vector3>();
            List<Vector3> sortedFaceNormals = new List<Vector3>();
            List<Vector3> sortedTransformedFaceNormals = new List<Vector3>();
            List<Vector3> sortedFaceColors = new List<Vector3>();

            // Insertion sort: each face's key is whichever of its three transformed corners has
            // the smallest z.
            for (int i = 0; i < this.triangleCount; i++) {
                Vector3 currDepth;

                if (transformedPoints[triangles[i*3]].z < transformedPoints[triangles[i*3 + 1]].z) {
                    currDepth = transformedPoints[triangles[i*3]];
                }else {
                    currDepth = transformedPoints[triangles[i*3 + 1]];
                }

                if(transformedPoints[triangles[i*3 + 2]].z < currDepth.z) {
                    currDepth = transformedPoints[triangles[i*3 + 2]];
                }

                
                bool foundPlace = false;
                for(int j = 0; j < i; j++) {
                    // Face i goes before the first sorted face whose key z is not smaller, giving
                    // ascending z with newer faces first among equals; indices go in at j*3
                    // because each face takes three slots.
                    if(!(currDepth.z > sortedDepths[j].z)) {
                        sortedTriangles.Insert(j*3, triangles[i*3]);
                        sortedTriangles.Insert(j*3 + 1, triangles[i*3 + 1]);
                        sortedTriangles.Insert(j*3 + 2, triangles[i*3 + 2]);
                        sortedDepths.Insert(j, currDepth);
                        sortedFaceNormals.Insert(j, faceNormals[i]);
                        sortedTransformedFaceNormals.Insert(j, transformedNormals[i]);
                        sortedFaceColors.Insert(j, faceColors[i]);

                        foundPlace = true;
                        break;
                    }
                }

                // No sorted face has a key at least as large, so this face goes at the end.
                if (!foundPlace) {
                    sortedTriangles.Add(triangles[i*3]);
                    sortedTriangles.Add(triangles[i*3 + 1]);
                    sortedTriangles.Add(triangles[i*3 + 2]);
                    sortedDepths.Add(currDepth);
                    sortedFaceNormals.Add(faceNormals[i]);
                    sortedTransformedFaceNormals.Add(transformedNormals[i]);
                    sortedFaceColors.Add(faceColors[i]);
                }
            }
            
            // points and transformedPoints keep their order because triangles index them by
            // vertex; only per-face arrays follow the new order.
            triangles =  sortedTriangles.ToArray();
            faceNormals = sortedFaceNormals.ToArray();
            transformedNormals = sortedTransformedFaceNormals.ToArray();
            faceColors = sortedFaceColors.ToArray();
        }
    }
}

/*
 * Builds a flat mesh that fills a polygon outline using marching squares. The polygon's bounds,
 * widened by a margin, are split into a regular grid of corner voxels. Each voxel is marked by
 * whether it lies inside or on the polygon, and each cell of four voxels becomes a square. Squares
 * that are not configuration 15 then pick up any polygon vertices inside them, and their edge
 * midpoints are moved onto the polygon boundary. Finally TriangulateSquare appends every square's
 * triangles to shared lists, and the squares array is handed back through the ref parameter.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using CiDy;

namespace CiDy {
    public static partial class CiDyUtils {
        /// <summary>
        /// The squares array passed in is replaced, so callers get a fresh resolution by resolution
        /// grid that matches the returned mesh.
        /// </summary>
        public static Mesh CreateMeshFromPoly(Vector3[] polygon, int resolution, ref CiDyVoxelSquare[,] squares) {
            Vector3 centroid = FindCentroid(polygon.ToList());

            CiDyVoxel[] polyPos = new CiDyVoxel[polygon.Length];
            for (int i = 0; i < polygon.Length; i++) {
                Vector3 pos = polygon[i];

                // Polygon vertices are flattened to the centroid's height, while grid voxels sit
                // at y = 0.
                pos.y = centroid.y;
                
                polyPos[i] = new CiDyVoxel(pos, 0.5f);
                // polyIndex keeps each voxel tied to its position in the input polygon after it is
                // attached to a square.
                polyPos[i].polyIndex = i;
            }

            // Starting from a unit box at the centroid means the bounds are never smaller than 1
            // on any axis, even for a degenerate polygon.
            Bounds bounds = new Bounds(centroid, Vector3.one);
            for (int i = 0; i < polygon.Length; i++) {
                bounds.Encapsulate(polygon[i]);
            }
            // Scaling the size keeps the centre fixed and adds a margin. For example, a
            // 10-unit-wide polygon becomes 16.18 wide, leaving about 3.09 on each side, so the
            // outer ring of nodes falls outside the polygon.
            bounds.size = bounds.size * 1.618f;
            
            Vector3 center = bounds.center;
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            
            Vector3 minZ = new Vector3(min.x, min.y, max.z);
            Vector3 maxZ = new Vector3(max.x, min.y, max.z);
            // Both points share max.z, so zLength is the bounds' width along x; xLength runs from
            // max.z to min.z, so it is the depth along z.
            float zLength = Vector3.Distance(minZ, maxZ);
            float xLength = Vector3.Distance(minZ, min);

            Vector3 size = bounds.size;
            Vector3 extents = bounds.extents;
            
            Vector3[] bl = new Vector3[4];
            bl[0] = center + new Vector3(extents.x, -extents.y, extents.z);
            bl[3] = center + new Vector3(extents.x, -extents.y, -extents.z);
            bl[1] = center + new Vector3(-extents.x, -extents.y, extents.z);
            // bl[2] is the minimum corner of the bounds and is the only corner read later, as the
            // grid origin.
            bl[2] = center + new Vector3(-extents.x, -extents.y, -extents.z);

            // xSpacing is the step along x and ySpacing the step along z. With a width of 16.18
            // and resolution 4, each x step is about 4.045.
            float xSpacing = zLength / resolution;
            float ySpacing = xLength / resolution;

            int count = 0;
            // nodes is indexed [x step, z step] and holds (resolution + 1) squared voxels, for
            // example 5 by 5 for resolution 4.
            CiDyVoxel[,] nodes = new CiDyVoxel[resolution + 1, resolution + 1];
            for (int i = 0; i <= resolution; i++) {
                for (int j = 0; j <= resolution; j++) {
                    float x = bl[2].x + (xSpacing * j);
                    float z = bl[2].z + (ySpacing * i);
                    nodes[j, i] = new CiDyVoxel(new Vector3(x, 0, z), 0.5f);

                    // A node is switched on when it lies inside or on the polygon; this state
                    // drives each square's configuration and the edge search below.
                    if (PointInsideOrOnLinePolygon(polygon.ToList(), new Vector3(x, 0, z))) {
                        nodes[j, i].state = true;
                    }
                    else {
                        nodes[j, i].state = false;
                    }
                    
                    count++;
                }
            }

            squares = new CiDyVoxelSquare[resolution, resolution];
            for (int i = 0; i <= resolution - 1; i++) {
                for (int j = 0; j <= resolution - 1; j++) {
                    CiDyVoxel tl = null;
                    CiDyVoxel tr = null;
                    CiDyVoxel br = null;
                    CiDyVoxel bl2 = null;

                    // Each square takes node (j, i), its neighbours one step along z and one step
                    // along x, and the diagonal node (j + 1, i + 1).
                    tl = nodes[j, i + 1];
                    tr = nodes[j + 1, i];
                    br = nodes[j + 1, i + 1];
                    bl2 = nodes[j, i];

                    CiDyVoxelSquare square = new CiDyVoxelSquare(tl, br, tr, bl2);
                    
                    squares[j, i] = square;

                    count++;
                }
            }

            for (int x = 0; x < squares.GetLength(0); x++) {
                for (int y = 0; y < squares.GetLength(1); y++) {
                    CiDyVoxelSquare cSquare = squares[x, y];
                    
                    // Squares with configuration 15 are left as built: no polygon vertices are
                    // attached and no midpoints are moved.
                    if (cSquare.configuration == 15) {
                        continue;
                    }
                    
                    // Any polygon vertex that falls inside or on this square's outline is
                    // attached, so the triangulation can follow the real outline corners.
                    for (int i = 0; i < polygon.Length; i++) {
                        if (PointInsideOrOnLinePolygon(cSquare.SquareOutline().ToList(), polygon[i])) {
                            squares[x, y].AddExteriorPoint(polyPos[i]);
                        }
                    }
                    
                    // For each corner that is on and whose neighbour along an edge is off, the
                    // edge crosses the boundary, so that edge's midpoint is moved to where it
                    // meets the polygon. If no intersection is found, the midpoint stays where it
                    // was.
                    if (cSquare.bottomLeft.state) {
                        if (!cSquare.topLeft.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.bottomLeft.position, cSquare.topLeft.position, polygon.ToList(),
                                ref intersect, true)) {
                                squares[x, y].centreLeft.position = intersect;
                            }
                        }

                        if (!cSquare.bottomRight.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.bottomLeft.position, cSquare.bottomRight.position, polygon.ToList(),
                                ref intersect, true)) {
                                squares[x, y].centreBottom.position = intersect;
                            }
                        }
                    }

                    if (cSquare.bottomRight.state) {
                        if (!cSquare.topRight.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.bottomRight.position, cSquare.topRight.position, polygon.ToList(),
                                ref intersect, true)) {
                                squares[x, y].centreRight.position = intersect;
                            }
                        }

                        // This check and the matching one above are mutually exclusive, so each
                        // crossing edge is handled once, from its inside end.
                        if (!cSquare.bottomLeft.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.bottomRight.position, cSquare.bottomLeft.position, polygon.ToList(),
                                ref intersect, true)) {
                                squares[x, y].centreBottom.position = intersect;
                            }
                        }
                    }

                    if (cSquare.topLeft.state) {
                        if (!cSquare.bottomLeft.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.topLeft.position, cSquare.bottomLeft.position, polygon.ToList(), ref intersect,
                                true)) {
                                squares[x, y].centreLeft.position = intersect;
                            }
                        }
                        
                        if (!cSquare.topRight.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.topLeft.position, cSquare.topRight.position, polygon.ToList(), ref intersect,
                                true)) {
                                squares[x, y].centreTop.position = intersect;
                            }
                        }
                    }
                    
                    if (cSquare.topRight.state) {
                        if (!cSquare.topLeft.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.topRight.position, cSquare.topLeft.position, polygon.ToList(),
                                ref intersect, true)) {
                                squares[x, y].centreTop.position = intersect;
                            }
                        }

                        if (!cSquare.bottomRight.state) {
                            Vector3 intersect = Vector3.zero;
                            if (IntersectsList(cSquare.topRight.position, cSquare.bottomRight.position, polygon.ToList(), ref intersect,
                                true)) {
                                squares[x, y].centreRight.position = intersect;
                            }
                        }
                    }
                }
            }
            
            Mesh mesh = new Mesh();
            List<Vector3> vertices = new List<Vector3>(0);
            List<int> indicies = new List<int>(0);
            mesh.name = $"Marching Square Mesh";
            for (int x = 0; x < squares.GetLength(0); x++) {
                for (int y = 0; y < squares.GetLength(1); y++) {
                    // All squares append to the same vertex and index lists, so the indices
                    // TriangulateSquare adds must point into the shared vertex list.
                    TriangulateSquare(squares[x, y], ref indicies, ref vertices);
                }
            }

            mesh.vertices = vertices.ToArray();
            mesh.triangles = indicies.ToArray();

            // UVs are the world x and z coordinates, so one UV unit spans one world unit and
            // textures tile by world position rather than per polygon.
            Vector2[] uvs = new Vector2[mesh.vertices.Length];
            for (int i = 0; i < mesh.vertices.Length; i++) {
                uvs[i] = new Vector2(mesh.vertices[i].x, mesh.vertices[i].z);
            }

            mesh.uv = uvs;
            // Normals and bounds are recalculated only after the vertices and triangles have been
            // assigned, so they reflect the finished mesh.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }

    }
}

// Stand-in for the CiDy package's marching-squares cells, for what CiDyUtils.CreateMeshFromPoly in
// src uses: a grid node (CiDyVoxel: a point that is inside or outside the outline) and a cell of
// four nodes (CiDyVoxelSquare) with the midpoints of its edges, its corner configuration and the
// outline points that fall in it.
using System.Collections.Generic;
using UnityEngine;

namespace CiDy
{
    public class CiDyVoxel
    {
        public Vector3 position;
        /// <summary>
        /// Inside the outline.
        /// </summary>
        public bool state;
        /// <summary>
        /// Which outline vertex this is, for a node made from one.
        /// </summary>
        public int polyIndex = -1;

        /// <summary>
        /// The size the caller gives is not needed here.
        /// </summary>
        public CiDyVoxel(Vector3 position, float size)
        {
            this.position = position;
        }
    }

    public class CiDyVoxelSquare
    {
        public CiDyVoxel topLeft, topRight, bottomRight, bottomLeft;
        /// <summary>
        /// Points on the edges, at the middle until the caller moves them onto the outline.
        /// </summary>
        public CiDyVoxel centreTop, centreRight, centreBottom, centreLeft;
        /// <summary>
        /// Which corners are inside: top left 8, top right 4, bottom right 2, bottom left 1.
        /// </summary>
        public int configuration;

        internal readonly List<CiDyVoxel> exteriorPoints = new List<CiDyVoxel>();

        public CiDyVoxelSquare(CiDyVoxel topLeft, CiDyVoxel topRight, CiDyVoxel bottomRight, CiDyVoxel bottomLeft)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomRight = bottomRight;
            this.bottomLeft = bottomLeft;

            centreTop = Middle(topLeft, topRight);
            centreRight = Middle(topRight, bottomRight);
            centreBottom = Middle(bottomRight, bottomLeft);
            centreLeft = Middle(bottomLeft, topLeft);

            if (topLeft.state) configuration += 8;
            if (topRight.state) configuration += 4;
            if (bottomRight.state) configuration += 2;
            if (bottomLeft.state) configuration += 1;
        }

        static CiDyVoxel Middle(CiDyVoxel a, CiDyVoxel b)
        {
            return new CiDyVoxel((a.position + b.position) * 0.5f, 0);
        }

        /// <summary>
        /// The four corners, around the cell.
        /// </summary>
        public Vector3[] SquareOutline()
        {
            return new[] { topLeft.position, topRight.position, bottomRight.position, bottomLeft.position };
        }

        /// <summary>
        /// An outline vertex that lies in the cell; it is kept in the cell's triangles.
        /// </summary>
        public void AddExteriorPoint(CiDyVoxel point)
        {
            if (!exteriorPoints.Contains(point))
            {
                exteriorPoints.Add(point);
            }
        }
    }
}

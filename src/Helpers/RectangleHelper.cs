/*
 * Pure geometry helpers. They build an ordered rectangle from two corners, classify a point by its
 * nearness to each edge, shift a rectangle while keeping it inside bounds, and split the area
 * around two rectangles into grid cells.
 */
using System;
using System.Drawing;

namespace LansaLin.Helpers
{
    public static class RectangleHelper
    {
        public static Rectangle FromPoints(Point a, Point b)
        {
            return FromCoordinates(a.X, b.X, a.Y, b.Y);
        }

        /// <summary>
        /// Sorts each axis so that width and height are never negative, whichever corner comes
        /// first; ax 10, bx 3, ay 5, by 8 gives left 3, top 5, right 10, bottom 8.
        /// </summary>
        public static Rectangle FromCoordinates(int ax, int bx, int ay, int by)
        {
            int left;
            int right;

            if (ax < bx)
            {
                left = ax;
                right = bx;
            }
            else
            {
                left = bx;
                right = ax;
            }

            int top;
            int bottom;

            if (ay < by)
            {
                top = ay;
                bottom = by;
            }
            else
            {
                top = by;
                bottom = ay;
            }

            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// A point outside the rectangle grown by threshold returns None, and so does a point deep
        /// inside it. Within threshold of an edge, each axis adds at most one flag, with Left
        /// taking precedence over Right and Top over Bottom. With left 100, right 200 and threshold
        /// 5, X 103 gives Left, X 150 gives no horizontal flag, and X 210 returns None.
        /// </summary>
        public static Proximity DetermineProximity(Rectangle rectangle, Point point, int threshold)
        {
            int leftBorder = rectangle.Left - threshold;
            if (point.X < leftBorder) return Proximity.None;

            int rightBorder = rectangle.Right + threshold;
            if (point.X > rightBorder) return Proximity.None;

            int topBorder = rectangle.Top - threshold;
            if (point.Y < topBorder) return Proximity.None;

            int bottomBorder = rectangle.Bottom + threshold;
            if (point.Y > bottomBorder) return Proximity.None;

            int innerLeft = rectangle.Left + threshold;
            int innerRight = rectangle.Right - threshold;
            Proximity value = Proximity.None;

            if (point.X < innerLeft) value |= Proximity.Left;
            else if (point.X > innerRight) value |= Proximity.Right;

            int innerTop = rectangle.Top + threshold;
            int innerBottom = rectangle.Bottom - threshold;
            if (point.Y < innerTop) value |= Proximity.Top;
            else if (point.Y > innerBottom) value |= Proximity.Bottom;

            return value;
        }

        /// <summary>
        /// Shifts the rectangle, then pushes it back inside bounds without changing its size, with
        /// bounds.Right - 1 and bounds.Bottom - 1 as the last allowed pixels. With bounds from 0 to
        /// 100, left 90, right 99 and diffX 10, right reaches 109, the overshoot is 10, and the
        /// rectangle returns to 90–99. Left and top are checked first, so an oversized rectangle is
        /// pinned there.
        /// </summary>
        public static Rectangle Move(Rectangle rectangle, int diffX, int diffY, Rectangle bounds)
        {
            int left = rectangle.Left + diffX;
            int top = rectangle.Top + diffY;
            int right = rectangle.Right + diffX;
            int bottom = rectangle.Bottom + diffY;

            if (left < bounds.Left)
            {
                int newDiffX = bounds.Left - left;
                left += newDiffX;
                right += newDiffX;
            }
            else if (right > bounds.Right - 1)
            {
                int newDiffX = right - bounds.Right + 1;
                left -= newDiffX;
                right -= newDiffX;
            }

            if (top < bounds.Top)
            {
                int newDiffY = bounds.Top - top;
                top += newDiffY;
                bottom += newDiffY;
            }
            else if (bottom > bounds.Bottom - 1)
            {
                int newDiffY = bottom - bounds.Bottom + 1;
                top -= newDiffY;
                bottom -= newDiffY;
            }

            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// The sorted edges form a three-by-three grid. The eight outer cells come back in reading
        /// order without the middle one, and a cell collapses to zero width or height where edges
        /// coincide. For r 0,0,10,10 and s 2,3,12,13 as left, top, right, bottom, cell 1 is 0,0,2,3
        /// and cell 8 is 10,10,12,13.
        /// </summary>
        public static Rectangle[] Xor(Rectangle r, Rectangle s)
        {
            var r1L = Math.Min(r.Left, s.Left);
            var r2L = Math.Max(r.Left, s.Left);
            var r3L = Math.Min(r.Right, s.Right);
            var r4L = Math.Max(r.Right, s.Right);

            var r1T = Math.Min(r.Top, s.Top);
            var r2T = Math.Max(r.Top, s.Top);
            var r1B = Math.Min(r.Bottom, s.Bottom);
            var r2B = Math.Max(r.Bottom, s.Bottom);

            return new[]
                   {
                       Rectangle.FromLTRB(r1L, r1T, r2L, r2T), // 1 upper left
                       Rectangle.FromLTRB(r2L, r1T, r3L, r2T), // 2 upper middle
                       Rectangle.FromLTRB(r3L, r1T, r4L, r2T), // 3 upper right
                       Rectangle.FromLTRB(r1L, r2T, r2L, r1B), // 4 middle left
                       Rectangle.FromLTRB(r3L, r2T, r4L, r1B), // 5 middle right
                       Rectangle.FromLTRB(r1L, r1B, r2L, r2B), // 6 lower left
                       Rectangle.FromLTRB(r2L, r1B, r3L, r2B), // 7 lower middle
                       Rectangle.FromLTRB(r3L, r1B, r4L, r2B), // 8 lower right
                   };
        }
    }
}

using System;

using UnityEngine;

namespace QTree
{
    /// <summary>
    /// Axis-aligned float rectangle anchored at its lower-left corner, with Y growing upward, so
    /// Top is Y plus Height. This is a mutable struct: setters and the instance Inflate, Offset and
    /// Intersect change only the copy they are called on.
    /// </summary>
    public struct BoundingRect : IEquatable<BoundingRect>
    {
        /// <summary>
        /// Never assigned, so it holds the struct's default value. Intersect returns it when two
        /// rectangles do not overlap, and IsEmpty reports it as empty.
        /// </summary>
        public static readonly BoundingRect Empty;
        private float x;
        private float y;
        private float width;
        private float height;

        /// <summary>
        /// Takes a centre and a full size. For example, FromCenter(10, 20, 4, 6) gives X=8, Y=17,
        /// Width=4, Height=6.
        /// </summary>
        public static BoundingRect FromCenter(float centerX, float centerY, float width, float height)
        {
            return new BoundingRect(centerX - width / 2f, centerY - height / 2f, width, height);
        }

        /// <summary>Creates a new <see cref="T:System.Drawing.Rectangle" /> with the specified location and size.</summary>
        /// <param name="x">The x-coordinate of the lower-left corner of the rectangle.</param>
        /// <param name="y">The y-coordinate of the lower-left corner of the rectangle.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public BoundingRect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>Creates a new <see cref="T:System.Drawing.Rectangle" /> from the specified <see cref="T:System.Drawing.Point" /> and <see cref="T:System.Drawing.Size" />.</summary>
        /// <param name="location">A <see cref="T:System.Drawing.Point" /> that represents the lower-left corner of the rectangular region.</param>
        /// <param name="size">A <see cref="T:System.Drawing.Size" /> that represents the width and height of the rectangular region.</param>
        public BoundingRect(Point location, Size size)
        {
            this.x = location.X;
            this.y = location.Y;
            this.width = size.Width;
            this.height = size.Height;
        }

        /// <summary>
        /// Builds a square of side 2 * radius around the centre. For example, centre (5, 5) with
        /// radius 2 gives X=3, Y=3, Width=4, Height=4.
        /// </summary>
        public BoundingRect(Vector2 center, float radius)
        {
            this.x = center.x - radius;
            this.y = center.y - radius;
            this.width = radius * 2;
            this.height = radius * 2;
        }

        /// <summary>
        /// Maps world X and Z onto the rectangle's X and Y and drops the Vector3 y component, so
        /// the ground plane is indexed regardless of height.
        /// </summary>
        public BoundingRect(Vector3 center, float radius) : this(new Vector2(center.x, center.z), radius) { }

        /// <summary>
        /// Takes edges, not a size. For example, FromLTRB(1, 2, 4, 7) gives X=1, Y=2, Width=3,
        /// Height=5. Swapped edges give a negative size, which IsEmpty treats as empty.
        /// </summary>
        public static BoundingRect FromLTRB(float left, float bottom, float right, float top)
        {
            return new BoundingRect(left, bottom, right - left, top - bottom);
        }

        /// <summary>Gets the x-coordinate of the lower-left corner of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The x-coordinate of the lower-left corner of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        /// <summary>Gets the y-coordinate of the lower-left corner of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The y-coordinate of the lower-left corner of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }

        /// <summary>Gets the width of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The width of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
            }
        }

        /// <summary>Gets the height of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The height of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float Height
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
            }
        }

        /// <summary>Gets the x-coordinate of the left edge of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The x-coordinate of the left edge of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float Left
        {
            get
            {
                return (float) this.X;
            }
        }

        /// <summary>Gets the y-coordinate of the top edge of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The y-coordinate of the top edge of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float Top
        {
            get
            {
                // The y axis points up here, so the top edge is Y plus Height rather than Y.
                return (float) this.Y + Height;
            }
        }

        /// <summary>Gets the x-coordinate that is the sum of the X and Width property values of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The x-coordinate that is the sum of X and Width of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float Right
        {
            get
            {
                return (float) ((double) this.X + (double) this.Width);
            }
        }

        /// <summary>Gets the y-coordinate of the bottom edge of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>The y-coordinate of the bottom edge, equal to Y, of this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public float Bottom
        {
            get
            {
                return (float) this.Y;
            }
        }

        /// <summary>Tests whether this <see cref="T:System.Drawing.Rectangle" /> has no area.</summary>
        /// <returns>This property returns true if the Width or Height of this <see cref="T:System.Drawing.Rectangle" /> is zero or less; otherwise, false.</returns>
        public bool IsEmpty
        {
            get
            {
                // Negative sizes also count as empty, not just zero.
                return this.Width <= 0f || this.Height <= 0f;
            }
        }

        public Point Location
        {
            get
            {
                return new Point(this.X, this.Y);
            }
            set
            {
                this.X = value.X;
                this.Y = value.Y;
            }
        }

        public Size Size
        {
            get
            {
                return new Size(this.Width, this.Height);
            }
            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        /// <summary>Tests whether <paramref name="obj" /> is a <see cref="T:System.Drawing.Rectangle" /> structure with the same location and size of this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>This method returns true if <paramref name="obj" /> is a <see cref="T:System.Drawing.Rectangle" /> structure and its X, Y, Width, and Height properties are equal to the corresponding properties of this <see cref="T:System.Drawing.Rectangle" /> structure; otherwise, false.</returns>
        /// <param name="obj">The <see cref="T:System.Object" /> to test. </param>
        public override bool Equals(object obj)
        {
            if (!(obj is BoundingRect))
                return false;
            BoundingRect boundingRect = (BoundingRect) obj;
            // Compares raw floats exactly, with no tolerance. A NaN in any field makes a rectangle
            // unequal even to itself.
            if ((double) boundingRect.X == (double) this.X && (double) boundingRect.Y == (double) this.Y && (double) boundingRect.Width == (double) this.Width)
                return (double) boundingRect.Height == (double) this.Height;
            else
                return false;
        }

        /// <summary>Determines whether the specified point is contained within this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>This method returns true if the point defined by x and y is contained within this <see cref="T:System.Drawing.Rectangle" /> structure; otherwise false.</returns>
        /// <param name="x">The x-coordinate of the test point. </param>
        /// <param name="y">The y-coordinate of the test point. </param>
        public bool Contains(float x, float y)
        {
            // All four edges are inclusive, so a point on the border is inside. For example, (0,
            // 0, 10, 10) contains (10, 10).
            if ((double) this.X <= (double) x && (double) x <= (double) this.Right && (double) this.Y <= (double) y)
                return (double) y <= (double) this.Top;
            else
                return false;
        }

        /// <summary>Determines whether the specified point is contained within this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>This method returns true if the point represented by <paramref name="pt" /> is contained within this <see cref="T:System.Drawing.Rectangle" /> structure; otherwise false.</returns>
        /// <param name="pt">The <see cref="T:System.Drawing.Point" /> to test. </param>
        public bool Contains(Point pt)
        {
            return this.Contains(pt.X, pt.Y);
        }

        /// <summary>Determines whether the specified <see cref="T:System.Drawing.Rectangle" /> structure is contained within this <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <returns>This method returns true if the rectangular region represented by <paramref name="rect" /> is entirely contained within this <see cref="T:System.Drawing.Rectangle" /> structure; otherwise false.</returns>
        /// <param name="rect">The <see cref="T:System.Drawing.Rectangle" /> to test. </param>
        public bool Contains(BoundingRect rect)
        {
            // Requires full containment with inclusive edges, so a rectangle contains an identical
            // one. QuadTree.Insert uses this to reject items that cross the root border.
            if ((double) rect.x >= (double) this.x && (double) rect.x + (double) rect.width <= (double) this.x + (double) this.width && (double) rect.y >= (double) this.y)
                return (double) rect.y + (double) rect.height <= (double) this.y + (double) this.height;
            else
                return false;
        }

        /// <summary>Gets the hash code for this <see cref="T:System.Drawing.Rectangle" /> structure. For information about the use of hash codes, see <see cref="M:System.Object.GetHashCode" />.</summary>
        /// <returns>The hash code for this <see cref="T:System.Drawing.Rectangle" /> structure.</returns>
        public override int GetHashCode()
        {
            // Each field is converted to an integer before the rotations and XOR. Rectangles that
            // differ only in their fractional parts can therefore share a hash, but equal
            // rectangles always hash alike.
            return (int) (uint) this.X ^ ((int) (uint) this.Y << 13 | (int) ((uint) this.Y >> 19)) ^ ((int) (uint) this.Width << 26 | (int) ((uint) this.Width >> 6)) ^ ((int) (uint) this.Height << 7 | (int) ((uint) this.Height >> 25));
        }

        /// <summary>Inflates this <see cref="T:System.Drawing.Rectangle" /> by the specified amount.</summary>
        /// <param name="x">The amount by which to inflate this <see cref="T:System.Drawing.Rectangle" /> horizontally. </param>
        /// <param name="y">The amount by which to inflate this <see cref="T:System.Drawing.Rectangle" /> vertically. </param>
        public void Inflate(float x, float y)
        {
            // Moves each side outward by the given amount, so the size grows by twice that amount.
            // For example, Inflate(1, 2) on (0, 0, 4, 4) gives (-1, -2, 6, 8). Negative amounts
            // shrink the rectangle and can leave it empty.
            this.X -= x;
            this.Y -= y;
            this.Width += 2 * x;
            this.Height += 2 * y;
        }

        public void Inflate(Size size)
        {
            this.Inflate(size.Width, size.Height);
        }

        /// <summary>Creates and returns an inflated copy of the specified <see cref="T:System.Drawing.Rectangle" /> structure. The copy is inflated by the specified amount. The original rectangle remains unmodified.</summary>
        /// <returns>The inflated <see cref="T:System.Drawing.Rectangle" />.</returns>
        /// <param name="rect">The <see cref="T:System.Drawing.Rectangle" /> with which to start. This rectangle is not modified. </param>
        /// <param name="x">The amount to inflate this <see cref="T:System.Drawing.Rectangle" /> horizontally. </param>
        /// <param name="y">The amount to inflate this <see cref="T:System.Drawing.Rectangle" /> vertically. </param>
        public static BoundingRect Inflate(BoundingRect rect, float x, float y)
        {
            // Works on a struct copy, so the caller's rectangle is left unmodified.
            BoundingRect boundingRect = rect;
            boundingRect.Inflate(x, y);
            return boundingRect;
        }

        /// <summary>Replaces this <see cref="T:System.Drawing.Rectangle" /> structure with the intersection of itself and the specified <see cref="T:System.Drawing.Rectangle" /> structure.</summary>
        /// <param name="rect">The rectangle with which to intersect. </param>
        public void Intersect(BoundingRect rect)
        {
            // If the two rectangles do not overlap, this rectangle becomes Empty.
            BoundingRect boundingRect = BoundingRect.Intersect(rect, this);
            this.X = boundingRect.X;
            this.Y = boundingRect.Y;
            this.Width = boundingRect.Width;
            this.Height = boundingRect.Height;
        }

        /// <summary>Returns a third <see cref="T:System.Drawing.Rectangle" /> structure representing the intersection of two other <see cref="T:System.Drawing.Rectangle" /> structures. If there is no intersection, an empty <see cref="T:System.Drawing.Rectangle" /> is returned.</summary>
        /// <returns>A <see cref="T:System.Drawing.Rectangle" /> that represents the intersection of <paramref name="a" /> and <paramref name="b" />. If there is no intersection, Empty is returned.</returns>
        /// <param name="b">A rectangle to intersect. </param>
        /// <param name="a">A rectangle to intersect. </param>
        public static BoundingRect Intersect(BoundingRect a, BoundingRect b)
        {
            float x1 = Mathf.Max(a.X, b.X);
            float num1 = Mathf.Min(a.Right, b.Right);
            float y1 = Mathf.Max(a.Y, b.Y);
            float num2 = Mathf.Min(a.Top, b.Top);
            // Uses >=, so rectangles that only touch still produce a result, with zero width or
            // height, instead of Empty. For example, (0, 0, 2, 2) and (2, 0, 2, 2) give (2, 0, 0,
            // 2).
            if ((double) num1 >= (double) x1 && (double) num2 >= (double) y1)
                return new BoundingRect(x1, y1, num1 - x1, num2 - y1);
            else
                return BoundingRect.Empty;
        }

        /// <summary>Determines if this rectangle intersects with <paramref name="rect" />.</summary>
        /// <returns>This method returns true if there is any intersection.</returns>
        /// <param name="rect">The rectangle to test. </param>
        public bool IntersectsWith(BoundingRect rect)
        {
            // Edges are inclusive, matching Intersect, so rectangles that share only an edge or a
            // corner count as intersecting.
            if ((double) rect.x <= (double) this.x + (double) this.width && (double) this.x <= (double) rect.x + (double) rect.width && (double) rect.y <= (double) this.y + (double) this.height)
                return (double) this.y <= (double) rect.y + (double) rect.height;
            else
                return false;
        }

        /// <summary>Gets a structure that contains the union of two structures.</summary>
        /// <returns>A <see cref="T:System.Drawing.Rectangle" /> that bounds the union of the two <see cref="T:System.Drawing.Rectangle" /> structures.</returns>
        /// <param name="b">A rectangle to union. </param>
        /// <param name="a">A rectangle to union. </param>
        public static BoundingRect Union(BoundingRect a, BoundingRect b)
        {
            // Returns the bounding box of both rectangles even when they are far apart. For
            // example, (0, 0, 1, 1) and (5, 5, 1, 1) give (0, 0, 6, 6). Empty inputs still widen
            // the result.
            float val1_1 = Math.Min(a.X, b.X);
            float val1_2 =Math.Max(a.X + a.Width, b.X + b.Width);
            float val1_3 = Math.Min(a.Y, b.Y);
            float val1_4 = Math.Max(a.Y + a.Height, b.Y + b.Height);
            return new BoundingRect(val1_1, val1_3, val1_2 - val1_1, val1_4 - val1_3);
        }

        /// <summary>Adjusts the location of this rectangle by a specified amount.</summary>
        /// <param name="pos">Amount to offset the location. </param>
        public void Offset(Point pos)
        {
            this.Offset(pos.X, pos.Y);
        }

        /// <summary>Adjusts the location of this rectangle by a specified amount.</summary>
        /// <param name="y">The amount to offset the location vertically. </param>
        /// <param name="x">The amount to offset the location horizontally. </param>
        public void Offset(float x, float y)
        {
            // Moves the rectangle only; width and height are unchanged.
            this.x += x;
            this.y += y;
        }

        /// <summary>Converts the Location and Size of this <see cref="T:System.Drawing.Rectangle" /> to a human-readable string.</summary>
        /// <returns>A string that contains the position, width, and height of this <see cref="T:System.Drawing.Rectangle" /> structure for example, {X=20,Y=20,Width=100,Height=50}.</returns>
        public override string ToString()
        {
            return "{X=" + (object) this.X + ",Y=" + (object) this.Y + ",Width=" + (object) this.Width + ",Height=" + (object) this.Height + "}";
        }

        /// <summary>Indicates whether the specified object is equal to this instance.</summary>
        /// <returns>true if <paramref name="other" /> is the same type as this instance and represents the same value; otherwise, false.</returns>
        /// <param name="other">The object to compare with the current instance. </param>
        public bool Equals(BoundingRect other)
        {
            // Uses the same exact per-field comparison as operator ==.
            return this == other;
        }

        /// <summary>Tests whether two specified rectangles are equal.</summary>
        /// <returns>This operator returns true if <paramref name="left" /> and <paramref name="right" /> have equal X, Y, Width, and Height properties; otherwise, false.</returns>
        /// <param name="right">The <see cref="T:System.Drawing.Rectangle" /> that is to the right of the equality operator. </param>
        /// <param name="left">The <see cref="T:System.Drawing.Rectangle" /> that is to the left of the equality operator. </param>
        public static bool operator ==(BoundingRect left, BoundingRect right)
        {
            if ((double) left.X == (double) right.X && (double) left.Y == (double) right.Y && (double) left.Width == (double) right.Width)
                return (double) left.Height == (double) right.Height;
            else
                return false;
        }

        /// <summary>Tests whether two specified rectangles are different.</summary>
        /// <returns>This operator returns true if <paramref name="left" /> and <paramref name="right" /> differ in either the X, Y, Width, or Height properties; otherwise, false.</returns>
        /// <param name="right">The <see cref="T:System.Drawing.Rectangle" /> that is to the right of the inequality operator. </param>
        /// <param name="left">The <see cref="T:System.Drawing.Rectangle" /> that is to the left of the inequality operator. </param>
        public static bool operator !=(BoundingRect left, BoundingRect right)
        {
            return !(left == right);
        }
    }
}

namespace QTree
{
    /// <summary>
    /// A position on the quad tree's plane.
    /// </summary>
    public struct Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X;
        public float Y;
    }
}

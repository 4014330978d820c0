namespace QTree
{
    /// <summary>
    /// A width and height on the quad tree's plane.
    /// </summary>
    public struct Size
    {
        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width;
        public float Height;
    }
}

namespace Assets._Game.FreeFlyCamera
{
    /// <summary>
    /// Marks a source of camera input; each link of a chain reads the concrete kind it expects.
    /// </summary>
    interface IInput
    {
    }
}

namespace Quarevel.Imaging
{
    /// <summary>
    /// Marks a control that displays a photo.
    /// </summary>
    public interface IDisplayableImage
    {
    }
}

namespace Quarevel.Imaging
{
    /// <summary>
    /// A photo of a list with the state of its check box: whether the user keeps it in the set.
    /// </summary>
    public class CheckablePhoto
    {
        public CheckablePhoto(PhotoImage photo, bool isChecked)
        {
            Photo = photo;
            IsChecked = isChecked;
        }

        public PhotoImage Photo { get; private set; }

        public bool IsChecked { get; private set; }
    }
}

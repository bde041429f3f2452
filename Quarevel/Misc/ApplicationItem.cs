namespace Quarevel.Misc
{
    /// <summary>
    /// A program that an image can be opened with: its executable and the name shown for it.
    /// </summary>
    public class ApplicationItem
    {
        public string FileName { get; set; }

        public string ApplicationName { get; private set; }

        public ApplicationItem(string fileName, string applicationName)
        {
            FileName = fileName;
            ApplicationName = applicationName;
        }

        public override string ToString()
        {
            return ApplicationName;
        }
    }
}

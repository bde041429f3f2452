namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// What the tone mapping works on: one ordinary (low dynamic range) photo, or the 32-bit image
    /// merged from bracketed photos.
    /// </summary>
    public enum EHdrDocumentType
    {
        LdrToneMap,
        Hdr32BitInput
    }
}

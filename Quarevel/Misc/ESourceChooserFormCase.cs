namespace Quarevel.Misc
{
    /// <summary>
    /// Which form the photos that were loaded call for. Declared in order: the cases up to Hdr
    /// show a plain list, those after it show the full form with the exposure values to check;
    /// callers compare with "&gt; Hdr".
    /// </summary>
    public enum ESourceChooserFormCase
    {
        /// <summary>Nothing was loaded.</summary>
        NoCase,
        /// <summary>A single 32-bit photo.</summary>
        OnlyRawFiles,
        /// <summary>A single photo to pre-process.</summary>
        PreProcessForm,
        /// <summary>Several photos whose exposure data is fine.</summary>
        Hdr,
        /// <summary>Several photos whose exposure values must be checked or entered.</summary>
        FullForm
    }
}

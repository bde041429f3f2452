namespace Quarevel.Misc
{
    /// <summary>
    /// A skinned control that caches images cut from its skin and can drop them, so that the next
    /// paint loads them again (after a change of skin or colour scheme).
    /// </summary>
    public interface IQuarevelControl
    {
        void CleanupSkinImages();
    }
}

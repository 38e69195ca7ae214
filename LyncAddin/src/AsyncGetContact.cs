using Framework;

namespace LyncAddin
{
    /// <summary>
    /// A contact lookup run on a worker thread: LyncAddinContactManager.BeginGetContact starts it
    /// with BeginInvoke and the caller's callback ends it with EndInvoke. searchField is "Uri"
    /// (searchValue an AddinURI) or "DisplayName" (searchValue a string).
    /// </summary>
    public delegate IContact AsyncGetContact(object searchValue, string searchField);
}

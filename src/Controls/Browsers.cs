namespace MimeTec.Controls.MultiBrowse
{
    /// <summary>
    /// The kinds of browse a MultiDialog can open.
    /// </summary>
    public enum Browsers
    {
        None,
        Path,
        File,
        OpenFile,
        SaveFile,
        ChooseFile,
        ChooseFolder
    }
}

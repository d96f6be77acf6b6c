namespace ZipItVM.Interfaces
{
    /// <summary>
    /// A window of the program, passed around as the owner of dialogs.
    /// </summary>
    public interface IWindow
    {
    }
}

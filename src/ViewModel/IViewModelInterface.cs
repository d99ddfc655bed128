/*
 * Declares a contract exposing a read-only Name plus parameterless Loaded and Reset methods.
 */
namespace MimeTec.Applications.VPad.ViewModel
{
    public interface IViewModelInterface
    {
        string Name { get; }
        void Loaded();
        void Reset();
    }
}

/*
 * Base contract with an untyped DataContext and a string-valued State.
 */
namespace Search.UI.ViewModel
{
    public interface IViewModelSupport
    {
        object DataContext { get; set; }
        string State { get; set; }
    }
}

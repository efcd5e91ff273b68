/*
 * Declares the operations a listener uses to show, hide, close and configure the search UI,
 * including its margin.
 */
using System.Windows;

namespace Search.Controller
{
    public interface IListenerUIController
    {
        void BringUIForward(); 
        void CloseUI();
        Thickness Margin { get; set; }
        bool CaptureInputToFile { get; set; }
        string InputFileName { get; set; }
        void HideUI();
        void SetWindowKeyDown(bool down);
    }
}

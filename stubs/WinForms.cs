// Stand-in for the maker's WinForms library (telmeren.WinForms), which is not available here.
// src/ uses only the splash screen's base interface, none of whose members it calls.
namespace telmeren.WinForms
{
    public interface ISplashScreen
    {
    }
}

/*
 * Two mouse actions for inactivity; None, value 0, is the default.
 */
namespace LedPanelDisplay.Models;

public enum InactiveMouseAction
{
    None = 0,
    Hide = 1
}

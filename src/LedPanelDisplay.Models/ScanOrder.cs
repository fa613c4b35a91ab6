/*
 * Two scan directions; LeftToRight, value 0, is the enum's default.
 */
namespace LedPanelDisplay.Models;

public enum ScanOrder
{
    LeftToRight = 0,
    RightToLeft = 1
}

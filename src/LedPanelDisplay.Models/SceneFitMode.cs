/*
 * Two scene fit modes; Fill, value 0, is the enum's default.
 */
namespace LedPanelDisplay.Models;

public enum SceneFitMode
{
    Fill = 0,
    Contain = 1
}

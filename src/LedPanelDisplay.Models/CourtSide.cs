/*
 * Names four court sides; Near is 0, the enum's default value.
 */
namespace LedPanelDisplay.Models;

public enum CourtSide
{
    Near = 0,
    Left = 1,
    Far = 2,
    Right = 3
}

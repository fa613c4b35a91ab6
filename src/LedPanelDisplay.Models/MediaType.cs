/*
 * Separates image from video media; Image, value 0, is the default.
 */
namespace LedPanelDisplay.Models;

public enum MediaType
{
    Image = 0,
    Video = 1
}

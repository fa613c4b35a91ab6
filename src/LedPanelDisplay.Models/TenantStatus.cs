/*
 * Three tenant states; Active, value 0, is what an unset field holds.
 */
namespace LedPanelDisplay.Models;

public enum TenantStatus
{
    Active = 0,
    Trial = 1,
    Expired = 2
}

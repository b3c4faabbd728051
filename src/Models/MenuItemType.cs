/*
 * Enumerates menu item kinds, implicitly numbered from Zeiten as zero through NFCScan as seven.
 */
namespace CaltaRo.Models;

public enum MenuItemType
{
    Zeiten,
    Info,
    Urlaub,
    Krank,
    Zeitenanzeige,
    KostenstellenModus,
    Nachrichten,
    NFCScan
}

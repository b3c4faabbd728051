using CaltaRo.Models;

namespace CaltaRo.Models;

/// <summary>
/// Menu targets; Browse is 0 and About is 1 by enum order.
/// </summary>
public enum MenuItemType
{
    Browse,
    About
}

/// <summary>
/// Sichtbar controls whether the entry is shown.
/// </summary>
public class HomeMenuItem
{
    public MenuItemType Id { get; set; }

    public string Title { get; set; }

    public bool Sichtbar { get; set; }
}

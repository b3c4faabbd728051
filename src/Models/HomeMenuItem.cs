/*
 * Describes a home menu entry by its MenuItemType id, a title and a bool flag Sichtbar.
 */
using CaltaRo.Models;

namespace CaltaRo.Models;

public class HomeMenuItem
{
    public MenuItemType Id { get; set; }

    public string Title { get; set; }

    public bool Sichtbar { get; set; }
}

using System;

/// <summary>
/// Values are bits and combine. NonExcluded | Excluded selects all scrap, and adding Special adds
/// the non-scrap sellables.
/// </summary>
[Flags]
public enum GrabbableObjectFilter
{
	// Scrap without the exclude tag.
	NonExcluded = 1 << 0,
	// Scrap with the exclude tag.
	Excluded = 1 << 1,
	// Sellable items that are not scrap.
	Special = 1 << 2,
}

namespace Diomedes.API;

using System;
using System.Collections.Generic;

/// <summary>Represents an incident reported by the Diomedes server.</summary>
/// <param name="Created">The DateTime this incident was reported at.</param>
/// <param name="LastUpdated">The last DateTime this incident was updated at.</param>
/// <param name="Active">Whether or not this incident is active.</param>
/// <param name="Contents">A dictionary of incident contents.</param>
public sealed record Incident(DateTime Created, DateTime LastUpdated, bool Active, Dictionary<string, Incident.Content> Contents)
{
	/// <summary>
	/// One entry of Incident.Contents; the dictionary key it is stored under is not held in this
	/// record.
	/// </summary>
	public sealed record Content(string Title, string ShortDesc, string Description);
}

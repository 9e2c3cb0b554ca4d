/*
 * Record of a save's file name, match ID and creation time.
 */
using System;

namespace Diomedes.Client.Saves;

public record SaveMetadata(
    string Name,
    int ID,
    DateTime Created
);

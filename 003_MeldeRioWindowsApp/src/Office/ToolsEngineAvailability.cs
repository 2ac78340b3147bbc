/*
 * Records which OfficeFamily values have a COM type registered under the ProgID picked for them,
 * and answers lookups from that set. The Lazy builds the set on the first call to Has or Any, and
 * every later call reuses it, so a registration made after that first call is not seen until the
 * process restarts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MeldeRio.Windows.App.Office;

// Which document families have an automation engine registered, checked once by its ProgID.
static class ToolsEngineAvailability
{
    static readonly Lazy<IReadOnlySet<MeldeRio.Windows.Office.Engines.OfficeFamily>> Installed = new(() =>
    {
        var found = new HashSet<MeldeRio.Windows.Office.Engines.OfficeFamily>();
        foreach (var family in Enum.GetValues<MeldeRio.Windows.Office.Engines.OfficeFamily>())
        {
            // A family with no ProgID string maps to null and is skipped, so a new enum value
            // counts as not installed until it gets a case here.
            var name = family switch
            {
                MeldeRio.Windows.Office.Engines.OfficeFamily.Word => pelbera.byw.aNg(),
                MeldeRio.Windows.Office.Engines.OfficeFamily.Excel => pelbera.byw.aNH(),
                MeldeRio.Windows.Office.Engines.OfficeFamily.PowerPoint => pelbera.byw.aNh(),
                _ => null,
            };
            // A security or COM failure while resolving one ProgID leaves only that family out;
            // the rest of the set is still built.
            try { if (name is not null && Type.GetTypeFromProgID(name) is not null) found.Add(family); }
            catch (Exception e) when (e is System.Security.SecurityException or COMException) { }
        }
        return found;
    });

    internal static bool Has(MeldeRio.Windows.Office.Engines.OfficeFamily family) => Installed.Value.Contains(family);
    internal static bool Any => Enum.GetValues<MeldeRio.Windows.Office.Engines.OfficeFamily>().Any(Has);
}

using System.Runtime.CompilerServices;

// The tracker's rules (idle, extend-or-new, the ALSA status read) are internal; the test project
// calls them directly.
[assembly: InternalsVisibleTo("Peltetra.Tests")]

// Lets the game's counter lines override Advanced FPS Counter's internal counter members, as they did in one assembly.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Assembly-CSharp")]

/// <summary>
/// Beat divisions MusicSync counts down to. Grid to Sixteenth index its per-division arrays;
/// None waits for nothing and NumQuantisations stands for no beat at all.
/// </summary>
public enum BeatQuantisation
{
	Grid = 0,
	Bar = 1,
	Beat = 2,
	Half = 3,
	Quarter = 4,
	Eighth = 5,
	Sixteenth = 6,
	None = 7,
	NumQuantisations = 8,
}

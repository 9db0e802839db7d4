/*
 * Tracks the chord and song section currently playing by reacting to named cues in the music. Each
 * chord cue sets a static ChordKey and passes the same name on as a state in the m_StateGroupName
 * group. Each section cue only sets a static MusicSection, which MusicSectionMelodyPostFix turns
 * into a name suffix. The values are static, so every instance writes to the same two fields and
 * any code can read the last cue received.
 */
using UnityEngine;

public class MusicChordInformer : MusicSyncMonoBehaviour {
	/// <summary>
	/// Each value corresponds to exactly one cue registered in Start and one handler below.
	/// </summary>
	public enum ChordKey{A_CHORD, AMIN_CHORD, B_CHORD, B_CHORD_2ND, BB_CHORD, BMIN_CHORD, C_CHORD, CMIN_CHORD, D_CHORD, DBMIN_CHORD, DMIN_CHORD, E_CHORD, EB_CHORD, EMIN_CHORD, F_CHORD, G_CHORD, GB_CHORD, GBMIN_CHORD, GMIN_CHORD, AB_CHORD, EBMIN_CHORD, DB_CHORD};
	
	public enum MusicSection {Section_A, Section_B, Section_C, Section_D, Section_E};
	
	/// <summary>
	/// The state group each chord handler passes to SyncController.SetState; the state names are
	/// the cue names.
	/// </summary>
	public string m_StateGroupName = "Chordchanges";
	
	/// <summary>
	/// Builds a suffix from the current section, for example "_MelodyForC" during Section_C. The
	/// default branch is reached only by a value outside the five declared sections, and it falls
	/// back to the A suffix.
	/// </summary>
	public static string MusicSectionMelodyPostFix
	{
		get {
			switch(s_CurrentSection)
			{
				case MusicSection.Section_A:
				{
					return "_MelodyForA";
				}
				case MusicSection.Section_B:
				{
					return "_MelodyForB";
				}
				case MusicSection.Section_C:
				{
					return "_MelodyForC";
				}
				case MusicSection.Section_D:
				{
					return "_MelodyForD";
				}
				case MusicSection.Section_E:
				{
					return "_MelodyForE";
				}
				default: { return "_MelodyForA"; }
			}
		}
	}
	
	/// <summary>
	/// Starts at C_CHORD and keeps that value until the first chord cue arrives.
	/// </summary>
	private static ChordKey s_CurrentChord = ChordKey.C_CHORD;
	public static ChordKey CurrentKey
	{
		get {
			return s_CurrentChord;
		}
	}
	
	/// <summary>
	/// Starts at Section_A, so the postfix reads "_MelodyForA" before any section cue.
	/// </summary>
	private static MusicSection s_CurrentSection = MusicSection.Section_A;
	public static MusicSection CurrentSection
	{
		get {
			return s_CurrentSection;
		}
	}
	
	/// <summary>
	/// Nothing is registered until boot has finished. The 22 chord cues and 5 section cues are each
	/// listed once, and every cue string matches the state name its handler sends.
	/// </summary>
	void Start() {
		if (Discord.BootLoader.Booted)
		{
			CallOnMusicUserCue(OnAChord, "A_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnAMinChord, "Amin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnBChord, "B_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnBChord2, "B_Chord_2nd", 0, int.MaxValue);
			CallOnMusicUserCue(OnBBChord, "Bb_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnBMinChord, "Bmin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnCChord, "C_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnCMinChord, "Cmin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnDChord, "D_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnDBMinChord, "Dbmin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnDMinChord, "Dmin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnEChord, "E_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnEBChord, "Eb_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnEMinChord, "Emin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnFChord, "F_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnGChord, "G_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnGBChord, "Gb_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnGBMinChord, "Gbmin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnGMinChord, "Gmin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnABChord, "Ab_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnEBMinChord, "Ebmin_Chord", 0, int.MaxValue);
			CallOnMusicUserCue(OnDBChord, "Db_Chord", 0, int.MaxValue);
			
			// Only the cue named with the _01 suffix of each pulse pattern is registered here, so
			// each section begins on that cue.
			CallOnMusicUserCue(SectionAStarted, "PulsePatternA_01", 0, int.MaxValue);
			CallOnMusicUserCue(SectionBStarted, "PulsePatternB_01", 0, int.MaxValue);
			CallOnMusicUserCue(SectionCStarted, "PulsePatternC_01", 0, int.MaxValue);
			CallOnMusicUserCue(SectionDStarted, "PulsePatternD_01", 0, int.MaxValue);
			CallOnMusicUserCue(SectionEStarted, "PulsePatternE_01", 0, int.MaxValue);
		}
	}
	
	/// <summary>
	/// Every chord handler follows this pattern: it sets the shared enum first, then sets the state
	/// with the same name as its cue.
	/// </summary>
	private void OnAChord()
	{
		s_CurrentChord = ChordKey.A_CHORD;
		SyncController.SetState(m_StateGroupName, "A_Chord", true);
	}
	
	private void OnAMinChord()
	{
		s_CurrentChord = ChordKey.AMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Amin_Chord", true);
	}
	
	private void OnBChord()
	{
		s_CurrentChord = ChordKey.B_CHORD;
		SyncController.SetState(m_StateGroupName, "B_Chord", true);
	}
	
	/// <summary>
	/// B_CHORD_2ND gets its own enum value and state name, separate from B_CHORD.
	/// </summary>
	private void OnBChord2()
	{
		s_CurrentChord = ChordKey.B_CHORD_2ND;
		SyncController.SetState(m_StateGroupName, "B_Chord_2nd", true);
	}
	
	private void OnBBChord()
	{
		s_CurrentChord = ChordKey.BB_CHORD;
		SyncController.SetState(m_StateGroupName, "Bb_Chord", true);
	}
	
	private void OnBMinChord()
	{
		s_CurrentChord = ChordKey.BMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Bmin_Chord", true);
	}
	
	private void OnCChord()
	{
		s_CurrentChord = ChordKey.C_CHORD;
		SyncController.SetState(m_StateGroupName, "C_Chord", true);
	}
	
	private void OnCMinChord()
	{
		s_CurrentChord = ChordKey.CMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Cmin_Chord", true);
	}
	
	private void OnDChord()
	{
		s_CurrentChord = ChordKey.D_CHORD;
		SyncController.SetState(m_StateGroupName, "D_Chord", true);
	}
	
	private void OnDBMinChord()
	{
		s_CurrentChord = ChordKey.DBMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Dbmin_Chord", true);
	}
	
	private void OnDMinChord()
	{
		s_CurrentChord = ChordKey.DMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Dmin_Chord", true);
	}
	
	private void OnEChord()
	{
		s_CurrentChord = ChordKey.E_CHORD;
		SyncController.SetState(m_StateGroupName, "E_Chord", true);
	}
	
	private void OnEBChord()
	{
		s_CurrentChord = ChordKey.EB_CHORD;
		SyncController.SetState(m_StateGroupName, "Eb_Chord", true);
	}
	
	private void OnEMinChord()
	{
		s_CurrentChord = ChordKey.EMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Emin_Chord", true);
	}
	
	private void OnFChord()
	{
		s_CurrentChord = ChordKey.F_CHORD;
		SyncController.SetState(m_StateGroupName, "F_Chord", true);
	}
	
	private void OnGChord()
	{
		s_CurrentChord = ChordKey.G_CHORD;
		SyncController.SetState(m_StateGroupName, "G_Chord", true);
	}
	
	private void OnGBChord()
	{
		s_CurrentChord = ChordKey.GB_CHORD;
		SyncController.SetState(m_StateGroupName, "Gb_Chord", true);
	}
	
	private void OnGBMinChord()
	{
		s_CurrentChord = ChordKey.GBMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Gbmin_Chord", true);
	}
	
	private void OnGMinChord()
	{
		s_CurrentChord = ChordKey.GMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Gmin_Chord", true);
	}
	
	private void OnABChord()
	{
		s_CurrentChord = ChordKey.AB_CHORD;
		SyncController.SetState(m_StateGroupName, "Ab_Chord", true);
	}
	
	private void OnEBMinChord()
	{
		s_CurrentChord = ChordKey.EBMIN_CHORD;
		SyncController.SetState(m_StateGroupName, "Ebmin_Chord", true);
	}
	
	/// <summary>
	/// Its enum value comes last in ChordKey, after AB_CHORD and EBMIN_CHORD.
	/// </summary>
	private void OnDBChord()
	{
		s_CurrentChord = ChordKey.DB_CHORD;
		SyncController.SetState(m_StateGroupName, "Db_Chord", true);
	}
	
	/// <summary>
	/// The section handlers only change the shared section and send no state.
	/// </summary>
	private void SectionAStarted()
	{
		s_CurrentSection = MusicSection.Section_A;
	}
	
	private void SectionBStarted()
	{
		s_CurrentSection = MusicSection.Section_B;
	}
	
	private void SectionCStarted()
	{
		s_CurrentSection = MusicSection.Section_C;
	}
	
	private void SectionDStarted()
	{
		s_CurrentSection = MusicSection.Section_D;
	}
	
	/// <summary>
	/// From here until the next section cue, the postfix reads "_MelodyForE".
	/// </summary>
	private void SectionEStarted()
	{
		s_CurrentSection = MusicSection.Section_E;
	}
	
	
}

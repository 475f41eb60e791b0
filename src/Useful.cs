/*
 * Static helpers for a Unity game. An audio registry keeps each added sound or music source with
 * its own volume, so master volume changes can rescale it. Other helpers set single components of
 * transform vectors, flatten a vector onto the horizontal plane, and record named crash markers
 * for logging. The static constructor sets IsDesktopApp from the running platform. Sources made by
 * AddSoundEffect or AddMusicSource go into soundData; later calls find them by source or by clip,
 * and master volume changes first drop entries whose source has been destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public static class Useful
{
	/// <summary>
	/// These act as "not given" defaults for pan2D and dopplerLevel and are compared by exact
	/// equality, so passing exactly -99 or 99 behaves like leaving the argument out.
	/// </summary>
	public const float Not2DSound = -99;
	public const float Not3DSound = 99;

	public static bool IsDesktopApp { get; private set; }
	public static bool UseTouchControls { get; set; }
	/// <summary>
	/// Looks up RealDTUpdate on the main camera on every read and returns 0.01 when that component
	/// is missing.
	/// </summary>
	public static float RealDT
	{
        get
        {
            RealDTUpdate realDTUpdate = Camera.main.GetComponent<RealDTUpdate>();
            return realDTUpdate != null ? realDTUpdate.RealDT : 0.01f;
        }
	}

	/// <summary>
	/// Crash markers are kept in order of last update, with the most recent at the end.
	/// </summary>
	static List<SoundData> soundData = new List<SoundData>();
	static List<CrashMarker> crashMarkers = new List<CrashMarker>();
    /// <summary>
    /// Shared buffer that PrintCrashMarkersInfo clears before each use.
    /// </summary>
    static StringBuilder sb = new StringBuilder();

	public static bool CrashMonitoringEnabled = false;
	/// <summary>
	/// Both master volumes start at 0, so sources added before the first ChangeSoundMasterVolume or
	/// ChangeMusicMasterVolume call play at volume 0 until that call runs.
	/// </summary>
	public static float SoundMasterVolume { get; private set; }
	public static float MusicMasterVolume { get; private set; }

    public delegate void SimpleVoidDelegate();

	/// <summary>
	/// Stores the unscaled volume so that source.volume = VolumeSelf * master volume can be
	/// recomputed whenever a master volume changes.
	/// </summary>
	private sealed class SoundData
	{
	    public AudioSource Source;
		public float VolumeSelf;
		public bool IsMusic;

        public SoundData(AudioSource source, float volumeSelf, bool isMusic = false)
		{
			Source = source;
			VolumeSelf = volumeSelf;
			IsMusic = isMusic;
		}
	}

	[System.Serializable]
	public struct EventReceivers
	{
        public GameObject ReceiverObject;
        public string CallbackFunction;

        /// <summary>
        /// Does nothing without a callback name and prefers ReceiverObject over senderObject. A
        /// null value sends the message with no argument, and DontRequireReceiver keeps a missing
        /// method from raising an error.
        /// </summary>
        public void SendMessage(object value, GameObject senderObject = null)
        {
            if (string.IsNullOrEmpty(CallbackFunction)) return;
            if (value != null)
            {
                if (ReceiverObject != null)
                    ReceiverObject.SendMessage(CallbackFunction, value, SendMessageOptions.DontRequireReceiver);
                else if (senderObject != null)
                    senderObject.SendMessage(CallbackFunction, value, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                if (ReceiverObject != null)
                    ReceiverObject.SendMessage(CallbackFunction, SendMessageOptions.DontRequireReceiver);
                else if (senderObject != null)
                    senderObject.SendMessage(CallbackFunction, SendMessageOptions.DontRequireReceiver);
            }
        }
	}

	static Useful()
	{
		// True for the Windows and OSX players, web players and editors; every other platform
		// gives false.
		IsDesktopApp = 
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXWebPlayer ||
            Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor;
	}

	public static AudioSource AddSoundEffect (GameObject owner, AudioClip clip, bool loop,
		float startVolumeSelf = 1, float startPitch = 1, bool playOnAwake = false, float pan2D = Not2DSound,
		float dopplerLevel = Not3DSound, float minDist = 1, float maxDist = 500)
	{
		// The volume is startVolumeSelf scaled by the sound master volume (0.5 at master 0.8 gives
		// 0.4). A given pan2D sets only the 2D pan; otherwise a given dopplerLevel applies the 3D
		// settings; with neither, Unity's defaults remain.
		AudioSource audioSrc = owner.AddComponent<AudioSource>();
		audioSrc.clip = clip;
		audioSrc.loop = loop;
        audioSrc.volume = startVolumeSelf * SoundMasterVolume;
		audioSrc.pitch = startPitch;
		audioSrc.playOnAwake = playOnAwake;

		if (pan2D != Not2DSound) // ignore 3D settings
			audioSrc.pan = pan2D;
        else if (dopplerLevel != Not3DSound) // ignore 2D settings
		{
			audioSrc.dopplerLevel = dopplerLevel;
			audioSrc.minDistance = minDist;
			audioSrc.maxDistance = maxDist;
		}

		soundData.Add(new SoundData(audioSrc, startVolumeSelf));

		return audioSrc;
	}

	public static AudioSource AddMusicSource(GameObject owner, AudioClip clip, float startVolumeSelf)
	{
		// Music always loops, is scaled by the music master volume and is registered with IsMusic
		// set.
		AudioSource audioSrc = owner.AddComponent<AudioSource>();
		audioSrc.clip = clip;
		audioSrc.loop = true;
        audioSrc.volume = startVolumeSelf * MusicMasterVolume;
		audioSrc.playOnAwake = false;
		soundData.Add(new SoundData(audioSrc, startVolumeSelf, true));
        return audioSrc;
	}

	/// <summary>
	/// A given source takes precedence over the clip. Only the first matching entry is destroyed
	/// and unregistered, and no match does nothing.
	/// </summary>
	public static void RemoveSoundSource(AudioSource audioSrc = null, AudioClip clip = null)
	{
        if (audioSrc != null)
        {
            int index = soundData.FindIndex(delegate(SoundData data) { return data.Source == audioSrc; });
            if (index >= 0)
            {
                Object.Destroy(soundData[index].Source);
                soundData.RemoveAt(index);
            }
        }
        else if (clip != null)
        {
            int index = soundData.FindIndex(delegate (SoundData data) { return data.Source.clip == clip; });
            if (index >= 0)
            {
                Object.Destroy(soundData[index].Source);
                soundData.RemoveAt(index);
            }
        }
	}

    public static AudioSource FindSoundSourceByClip (AudioClip clip)
	{
        int index = soundData.FindIndex(delegate (SoundData data) { return data.Source.clip == clip; });
        return index >= 0 ? soundData[index].Source : null;
	}

	/// <summary>
	/// A source that was never registered still gets volumeSelf scaled by the sound master volume,
	/// but its volume is not stored for later rescaling.
	/// </summary>
	public static void ChangeSoundSourceVolumeSelf(AudioSource audioSrc, float volumeSelf)
	{
        int index = soundData.FindIndex(delegate (SoundData data) { return data.Source == audioSrc; });
        if (index >= 0)
        {
            float masterVol = soundData[index].IsMusic ? MusicMasterVolume : SoundMasterVolume;
            soundData[index].Source.volume = volumeSelf * masterVol;
            soundData[index].VolumeSelf = volumeSelf;
        }
        else
            audioSrc.volume = volumeSelf * SoundMasterVolume;
	}

	/// <summary>
	/// Only the first registered source playing this clip is changed; an unregistered clip is
	/// ignored.
	/// </summary>
	public static void ChangeSoundSourceVolumeSelf(AudioClip clip, float volumeSelf)
	{
        int index = soundData.FindIndex(delegate (SoundData data) { return data.Source.clip == clip; });
        if (index >= 0)
        {
            float masterVol = soundData[index].IsMusic ? MusicMasterVolume : SoundMasterVolume;
            soundData[index].Source.volume = volumeSelf * masterVol;
            soundData[index].VolumeSelf = volumeSelf;
        }
	}

	public static void ChangeSoundMasterVolume(float volume)
	{
		SoundMasterVolume = volume;
		// Unity's == null is true for destroyed components, so entries whose source was destroyed
		// elsewhere are purged before rescaling.
		soundData.RemoveAll(delegate (SoundData data) { return data.Source == null; });
		foreach (SoundData data in soundData)
		{
			if (data.IsMusic) continue;
			data.Source.volume = data.VolumeSelf * volume;
		}
	}

	public static void ChangeMusicMasterVolume(float volume)
	{
		MusicMasterVolume = volume;
		soundData.RemoveAll(delegate (SoundData data) { return data.Source == null; });
		foreach (SoundData data in soundData)
		{
			if (!data.IsMusic) continue;
			data.Source.volume = data.VolumeSelf * volume;
		}
	}

	/// <summary>
	/// Selects which vector components the ChangeTransform helpers overwrite.
	/// </summary>
	public enum ElemName
	{
		X,
		Y,
		Z,
		XY,
		XZ,
		YZ,
		XYZ,
	}

	/// <summary>
	/// vals are consumed in x, y, z order for the named components only; ChangeTransformPos(t,
	/// ElemName.XZ, 3, 7) sets x = 3 and z = 7 and keeps y.
	/// </summary>
	public static void ChangeTransformPos(Transform transform, ElemName elemName, params float[] vals)
	{
        transform.position = ModifyVector3(transform.position, elemName, vals);
	}

	public static void ChangeTransformLocalPos(Transform transform, ElemName elemName, params float[] vals)
	{
		transform.localPosition = ModifyVector3(transform.localPosition, elemName, vals);
	}

	public static void ChangeTransformEulers(Transform transform, ElemName elemName, params float[] vals)
	{
        transform.eulerAngles = ModifyVector3(transform.eulerAngles, elemName, vals);
	}

    public static void ChangeTransformLocalEulers(Transform transform, ElemName elemName, params float[] vals)
    {
        transform.localEulerAngles = ModifyVector3(transform.localEulerAngles, elemName, vals);
    }

	public static void ChangeTransformLocalScale(Transform transform, ElemName elemName, params float[] vals)
	{
		transform.localScale = ModifyVector3(transform.localScale, elemName, vals);
	}

	static Vector3 ModifyVector3(Vector3 p, ElemName elemName, params float[] vals)
	{
		// Too few vals throw IndexOutOfRangeException, and extra vals are ignored.
		switch(elemName)
		{
		    case ElemName.X: p.x = vals[0];	break;
		    case ElemName.Y: p.y = vals[0];	break;
		    case ElemName.Z: p.z = vals[0];	break;
		    case ElemName.XY: p.x = vals[0]; p.y = vals[1];	break;
		    case ElemName.XZ: p.x = vals[0]; p.z = vals[1];	break;
		    case ElemName.YZ: p.y = vals[0]; p.z = vals[1];	break;
		    case ElemName.XYZ: p.x = vals[0]; p.y = vals[1]; p.z = vals[2];	break;
		}

		return p;
	}

	/// <summary>
	/// Zeroes y and optionally normalizes, so (3, 5, 4) becomes (3, 0, 4), or (0.6, 0, 0.8) when
	/// normalize is true.
	/// </summary>
	public static Vector3 GetPlanarVector(this Vector3 vector, bool normalize = false)
	{
		vector.y = 0;
	    if (normalize)
            vector.Normalize();
		return vector;
	}

	class CrashMarker
	{
		public string Name;
		public int Branch;
		public int Iteration;
	}

	/// <summary>
	/// Does nothing unless CrashMonitoringEnabled is set.
	/// </summary>
	public static void ResetAllCrashMarkersIterations ()
	{
        if (!CrashMonitoringEnabled)
            return;
		foreach (CrashMarker crashMarker in crashMarkers)
			crashMarker.Iteration = 0;
	}

	/// <summary>
	/// An existing marker gets the new branch and one more iteration and is moved to the end; a new
	/// marker starts at iteration 1. Calls for A, B and then A leave B(1) followed by A(2).
	/// </summary>
	public static void SetCrashMarker (string name, int branch, bool printHere = false)
	{
        if (!CrashMonitoringEnabled)
            return;
		
		int index = crashMarkers.FindIndex (delegate(CrashMarker cm) { return cm.Name == name; } );
		if (index >= 0)
		{
			CrashMarker crashMarker = crashMarkers [index];
			crashMarker.Branch = branch;
			crashMarker.Iteration++;
			crashMarkers.RemoveAt(index);
			crashMarkers.Add(crashMarker);
		}
		else
		{
			CrashMarker crashMarker = new CrashMarker ();
			crashMarker.Name = name;
			crashMarker.Branch = branch;
			crashMarker.Iteration = 1;
			crashMarkers.Add(crashMarker);
		}

		if (printHere)
			PrintCrashMarkersInfo ();
	}

	/// <summary>
	/// Logs one line per marker in the form "Name | B:branch | I:iteration", whether or not
	/// monitoring is enabled.
	/// </summary>
	public static void PrintCrashMarkersInfo ()
	{
		sb.Remove (0, sb.Length);
        foreach (CrashMarker crashMarker in crashMarkers)
		    sb.AppendFormat ("{0} | B:{1} | I:{2}\n", crashMarker.Name, crashMarker.Branch, crashMarker.Iteration);
		Debug.Log(sb.ToString ());
	}
}

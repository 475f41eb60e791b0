using UnityEngine;

public class FlightRoute : MonoBehaviour
{
	public string BriefingText;
	public int TimeWeatherId;
	public AudioClip MusicClip;
	
	private string[] m_weatherTypes = new string []{
		"",
		"Sun",
		"Clear sky",
		"Rain",
		"Fog",
		"Clear sky",
		"Dawn",
		"Rain and lightning at sunset",
		"Sunset",
		"Fog and rain",
		"Sunny with clouds",
		"Wind",
		"Rain and lighting at night",
		"Rain and Lighting"
	};

	void Awake ()
	{
		// Ids above 3 skip one entry, so id 4 maps to "Rain" as id 3 does. An authored briefing is
		// kept for the manager to complete.
		if (string.IsNullOrEmpty(BriefingText))
			BriefingText = m_weatherTypes[TimeWeatherId>3 ? TimeWeatherId-1 : TimeWeatherId];
	}
}

/*
 * Stores a click URL from ParseURL and opens it in OpenURL when not empty.
 */
using UnityEngine;

public class AdOpener : MonoBehaviour {

    private string url;

    public void OpenURL()
    {
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

    public void ParseURL(string _url)
    {
        url = _url;
    }
}

/*
 * Level-select button. The label's 1-based number gives IdxLevel, and SetStatus shows a locked
 * state for a negative star count or the number with filled stars.
 */
using UnityEngine;

public class LevelButton : MonoBehaviour
{
	public static string StarEmpty = "StarEmpty";
	public static string StarFull = "StarFull";

	public UILabel LevelNumber;
	public UISprite Lock;
	public UISprite Star1;
	public UISprite Star2;
	public UISprite Star3;
	[HideInInspector]
	public int IdxLevel;

	void Awake()
	{
		// A failed parse leaves 0, so IdxLevel becomes -1.
		int.TryParse(LevelNumber.text, out IdxLevel);
		IdxLevel--;
	}

	public void SetStatus(int numStars)
	{
		UIButton button = GetComponent<UIButton>();

		if (numStars < 0)
		{
			button.isEnabled = false;
			Lock.gameObject.SetActive(true);
			LevelNumber.gameObject.SetActive(false);
			Star1.gameObject.SetActive(false);
			Star2.gameObject.SetActive(false);
			Star3.gameObject.SetActive(false);
		}
		else
		{
			button.isEnabled = true;
			Lock.gameObject.SetActive(false);
			LevelNumber.gameObject.SetActive(true);
			Star1.gameObject.SetActive(true);
			Star2.gameObject.SetActive(true);
			Star3.gameObject.SetActive(true);
		}

		// Each star fills once the count reaches its position: 2 fills Star1 and Star2, and a
		// locked button sets all three empty.
		Star1.spriteName = (numStars < 1) ? StarEmpty : StarFull;
		Star2.spriteName = (numStars < 2) ? StarEmpty : StarFull;
		Star3.spriteName = (numStars < 3) ? StarEmpty : StarFull;
	}
}

/*
 * Pause menu. Showing it freezes time and selects Resume, and hiding it restores time. The Menu
 * button toggles it and Cancel hides it. While it is open, a cursor image eases toward the
 * selected UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{
	public GameObject	menuRoot;
	public Button		resumeButton;
	public Button		quitButton;
	public Image		cursor;

	void Start()
	{
		menuRoot.SetActive(false);
	}

	public void ToggleMenu()
	{
		if (menuRoot.activeSelf)
		{
			HideMenu();
		}
		else
		{
			ShowMenu();
		}
	}

	public void ChangePlayerCount(int playerCount)
	{
		HideMenu();
	}

	public void ShowMenu()
	{
		Time.timeScale = 0;
		menuRoot.SetActive(true);
		resumeButton.Select();
		UpdateCursor(1);
	}

	public void HideMenu()
	{
		Time.timeScale = 1;
		menuRoot.SetActive(false);
	}

	public void Quit()
	{
		Application.Quit();
	}

	void Update()
	{
		if (Input.GetButtonDown("Menu"))
		{
			ToggleMenu();
		}
		else if (menuRoot.activeSelf && Input.GetButtonDown("Cancel"))
		{
			HideMenu();
		}

		if (menuRoot.activeSelf)
		{
			UpdateCursor(0.5f);
		}
	}

	void UpdateCursor(float step)
	{
		GameObject selected = EventSystem.current.currentSelectedGameObject;
		if (selected == null)
		{
			return;
		}
		// Step 1 when shown snaps the cursor into place, while 0.5 per frame eases it afterward.
		cursor.transform.position = Vector3.Lerp(cursor.transform.position, selected.transform.position, step);
		// Scale closes half the gap each frame, narrowing to 0.8 width on the Quit button.
		if (selected != quitButton.gameObject)
		{
			cursor.transform.localScale += (Vector3.one - cursor.transform.localScale) * 0.5f;
		}
		else
		{
			cursor.transform.localScale += (new Vector3(0.8f, 1, 1) - cursor.transform.localScale) * 0.5f;
		}
	}
}

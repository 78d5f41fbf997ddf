/*
 * While enabled, answers each "LoadBitmaps" event by setting its Image sprite to Achievement when
 * the PlayerPrefs integer stored under Name equals 1. Any other value leaves the sprite unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementImageDisplay : MonoBehaviour
{
    public Sprite Achievement;
    public string Name;

    private void OnEnable()
    {
        EventManager.AddEvent("LoadBitmaps", LoadBitmaps);
    }

    private void OnDisable()
    {
        EventManager.RemoveEvent("LoadBitmaps", LoadBitmaps);
    }

    public void LoadBitmaps()
    {
        if (PlayerPrefs.GetInt(Name) == 1)
        {
            gameObject.GetComponent<Image>().sprite = Achievement;
        }
    }
}

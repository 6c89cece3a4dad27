/*
 * Scrolls the credits text once. Start fills in the playtime and death-count placeholders and
 * sizes the font from the camera scale. It then places the text at StartPosition, below
 * EndPosition, and waits ScrollPause seconds. FixedUpdate eases the y position from start to end
 * along EaseInOutCurve over 40 seconds of curve time. On arrival it stops and sets
 * MainSetup.DoExitRoomDelayed to ScrollPause.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EndCredits : MonoBehaviour
{
    public float ScrollPause = 1f;
    public AnimationCurve EaseInOutCurve;

    private Text CreditsComponent;
    private RectTransform m_RectTransform;
    private float StartPosition;
    private float EndPosition;
    private float StartTime;

    private bool StartScrolling;

    void Awake()
    {
        CreditsComponent = GetComponent<Text>();
        m_RectTransform = GetComponent<RectTransform>();
    }

    IEnumerator Start()
    {
        // Fill final data about the player
        CreditsComponent.text = CreditsComponent.text.Replace("{playtime}", FormatPlaytime());
        CreditsComponent.text = CreditsComponent.text.Replace("{total_deaths}", LevelManager.TotalDeaths.ToString());

        // Adjust font size acordingly to screen resolution
        CreditsComponent.fontSize = (int)(12 * (CamerasInit.GetUPP() / 100f - 1f));
        
        if (PlayerPrefs.HasKey("Option_WindowSize"))
        {
            // Window sizes 1 and 2 both set lineSpacing to 1; any other stored value keeps the
            // inspector spacing.
            switch (PlayerPrefs.GetInt("Option_WindowSize"))
            {
                case 1:
                    CreditsComponent.lineSpacing = 1f;
                    break;
                case 2:
                    CreditsComponent.lineSpacing = 1f;
                    break;
            }
        }

        // Set scroll limits
        StartPosition = -CreditsComponent.preferredHeight + Screen.height / 2 + (CreditsComponent.fontSize - CreditsComponent.lineSpacing) / 2;
        EndPosition = Screen.height / 2 - (CreditsComponent.fontSize - CreditsComponent.lineSpacing) / 2;

        m_RectTransform.anchoredPosition = new Vector3(0, StartPosition, 0);
        yield return new WaitForSeconds(ScrollPause);

        StartTime = Time.time;
        StartScrolling = true;
    }

    void FixedUpdate()
    {
        if (StartScrolling)
        {
            if(m_RectTransform.anchoredPosition.y < EndPosition)
            {
                // The scroll reaches EndPosition only if the curve evaluates to 1 or more. The
                // early return skips the finish check while scrolling continues.
                float newY = StartPosition + ((EndPosition - StartPosition) * EaseInOutCurve.Evaluate((Time.time - StartTime) / 40));
                m_RectTransform.anchoredPosition = new Vector2(0, newY);
                return;
            }
        }

        if (StartScrolling)
        {
            if(m_RectTransform.anchoredPosition.y >= EndPosition)
            {
                // Clearing StartScrolling in the same step means DoExitRoomDelayed is set only
                // once.
                StartScrolling = false;
                MainSetup.DoExitRoomDelayed = ScrollPause;
            }
        }
        
    }

    string FormatPlaytime()
    {
        // Example: 3,720 seconds gives "1 HOUR AND 2 MINUTES" and 7,200 gives "2 HOURS". 59 gives
        // "0 MINUTES", because seconds are dropped. TotalHours folds days into hours.
        System.TimeSpan t = System.TimeSpan.FromSeconds(LevelManager.PlayedTime);
        string format = string.Empty;
        int hours = (int)t.TotalHours;
        int minutes = t.Minutes;

        string hourFormatted = string.Format("{0} HOUR{1}", hours, hours != 1 ? "S" : string.Empty);
        string minuteFormatted = string.Format("{0} MINUTE{1}", minutes, minutes != 1 ? "S" : string.Empty);

        if (hours > 0 && minutes > 0)
        {
            format = string.Format("{0} AND {1}", hourFormatted, minuteFormatted);
        }
        else if (hours > 0 && minutes == 0)
        {
            format = string.Format("{0}", hourFormatted);
        }
        else if (hours == 0)
        {
            format = string.Format("{0}", minuteFormatted);
        }

        return format;
    }

}

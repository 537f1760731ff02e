/*
 * Reconnect panel. BeginAttempts shows it and starts polling, and Update keeps requesting the
 * server time through Web until a reply with JSON arrives, which resumes the NetworkManager and
 * hides the panel. Each failed or empty reply counts as an attempt, and after attemptsCap attempts
 * it gives up with an error message.
 */
using Briteto;

using UnityEngine;

public class uiConnectMessage : MonoBehaviour
{
    #region inspectorProperties
    public GameObject content;
    public int attemptsCap = 5;
    public int attempts;
    public float attemptDelay = 2;
    public tk2dTextMesh attemptLbl;
    public tk2dTextMesh messageLbl;
    #endregion

    private float nextAttempt;
    private bool checking;
    private Web web;

    public static uiConnectMessage Instance { get; private set; }
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        content.SetActive(false);
    }

    private void Update()
    {
        if (checking)
        {
            // Requests wait until Time.time passes nextAttempt, which each failure sets
            // attemptDelay seconds ahead.
            if (Time.time > nextAttempt)
            {
                if (web == null)
                {
                    web = new Web();
                    StartCoroutine(web.GetServerTime());
                }
                else
                    if (web.queryReady)
                    {
                        if (web.json != null)
                        {
                            NetworkManager.Instance.ResumeNetwork();
                            checking = false;
                            web = null;
                            content.SetActive(false);
                        }
                        else
                            AddAttempt();
                    }
                    else
                    {
                        if (web.queryFailed)
                            AddAttempt();
                    }
            }
        }
    }

    private void AddAttempt()
    {
        web = null;
        attempts++;
        // E.g. with a cap of 5 and a delay of 2, a fourth failure at 10 s retries at 12 s, while
        // the fifth failure shows the error.
        if (attempts >= attemptsCap)
        {
            checking = false;
            uiErrorMessage.Instance.Show("Network Connection Error", "Unable to connect to the crystal crusade servers, please try again later.", true);
            content.SetActive(false);
        }
        else
            nextAttempt = Time.time + attemptDelay;

        attemptLbl.text = attempts + " connection attempts.";
    }

    public void BeginAttempts(string t, string b)
    {
        // Calls made while already checking are ignored, so the attempt count is not reset
        // mid-run.
        if (checking)
            return;

        attempts = 0;
        checking = true;
        content.SetActive(true);
        messageLbl.text = NetworkManager.Instance.m_lastState.ToString();
    }
}

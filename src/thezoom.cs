/*
 * Scales a set of UI canvases by changing each CanvasScaler's reference resolution, either from a
 * two-finger pinch in Update or from zoomin and zoomout, and saves the result per scene in
 * PlayerPrefs. Start must run first: it sizes thecanvasextent, which mirrors each canvas's current
 * resolution, and loadzoom then restores saved values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class thezoom : MonoBehaviour
{
    /// <summary>
    /// Finger positions from the previous frame of a pinch; only the first two slots are used.
    /// </summary>
    Vector2[] touchzoompos = new Vector2[3];
    public static bool istouchscreen = false;

    public GameObject cache;

    /// <summary>
    /// Touch count of the previous frame, used to spot the start of a pinch.
    /// </summary>
    int lasttouchcount;
    /// <summary>
    /// 1 while a pinch is under way; reset to 0 whenever the touch count is not two.
    /// </summary>
    int zoomtouchphase;
    public Canvas[] thecanvas;
    /// <summary>
    /// Copy of each canvas's reference resolution, updated on every zoom change and read through
    /// getcanvasextents.
    /// </summary>
    public Vector2[] thecanvasextent;
    public static bool zoomchanged = false;

    void Start()
    {
        thecanvasextent = new Vector2[thecanvas.Length];
        for (int n = 0; n<thecanvas.Length; n++)
            thecanvasextent[n] = thecanvas[n].GetComponent<CanvasScaler>().referenceResolution;
        loadzoom();
    }

    /// <summary>
    /// Any touch marks the device as touch and hides the first two children. With two fingers cache
    /// is shown, and the pinch begins on the frame the count rises to two. While both fingers move,
    /// the ratio of new to old finger distance scales every canvas.
    /// </summary>
    void Update()
    {
        int num = Input.touchCount;
        if (num>0)
        {
            istouchscreen = true;
            gameObject.transform.GetChild(0).gameObject.SetActive(false);
            gameObject.transform.GetChild(1).gameObject.SetActive(false);
        }

        if (num==2)
        {
            cache.SetActive(true);
            if (lasttouchcount==0 || lasttouchcount==1)
            {
                zoomtouchphase = 1;
                touchzoompos[0] = Input.touches[0].position;
                touchzoompos[1] = Input.touches[1].position;
            }
            if (lasttouchcount==2 && zoomtouchphase==1 && Input.touches[0].phase==TouchPhase.Moved && Input.touches[1].phase==TouchPhase.Moved)
            {
                float distzoom1 = Mathf.Sqrt(Mathf.Pow(touchzoompos[1].x-touchzoompos[0].x, 2)+Mathf.Pow(touchzoompos[1].y-touchzoompos[0].y, 2));
                float distzoom2 = Mathf.Sqrt(Mathf.Pow(Input.touches[1].position.x-Input.touches[0].position.x, 2)+Mathf.Pow(Input.touches[1].position.y-Input.touches[0].position.y, 2));
                if (distzoom1!=0)
                {
                    // The ratio is frame to frame, because the positions are stored again below.
                    // Pinching in (ratio < 1) divides, so the reference resolution grows and the
                    // UI shrinks: 200 to 180 pixels gives 0.9, and a width of 800 becomes about
                    // 889.
                    float distzoom = distzoom2/distzoom1;
                    if (distzoom<1.0f)
                    {
                        int n;
                        for (n = 0; n<thecanvas.Length; n++)
                        {
                            Vector2 sz = thecanvas[n].GetComponent<CanvasScaler>().referenceResolution;
                            {
                                sz.x /= distzoom;
                                sz.y /= distzoom;
                            }
                            thecanvasextent[n] = sz;
                            thecanvas[n].GetComponent<CanvasScaler>().referenceResolution = sz;
                            zoomchanged = true;
                        }
                        savezoom();
                    }
                    // Spreading the fingers lowers the resolution and enlarges the UI, but only
                    // while the width is above 400.
                    if (distzoom>1.0f)
                    {
                        int n;
                        for (n = 0; n<thecanvas.Length; n++)
                        {
                            Vector2 sz = thecanvas[n].GetComponent<CanvasScaler>().referenceResolution;
                            if (sz.x>400)
                            {
                                sz.x /= distzoom;
                                sz.y /= distzoom;
                            }
                            thecanvasextent[n] = sz;
                            thecanvas[n].GetComponent<CanvasScaler>().referenceResolution = sz;
                            zoomchanged = true;
                        }
                        savezoom();
                    }

                }
                touchzoompos[0] = Input.touches[0].position;
                touchzoompos[1] = Input.touches[1].position;
            }

        }
        else
        {
            zoomtouchphase = 0;
            cache.SetActive(false);
        }
        lasttouchcount = Input.touchCount;
    }

    /// <summary>
    /// Falls back to 800 by 600 for a canvas not in the list.
    /// </summary>
    public Vector2 getcanvasextents(Canvas cv)
    {
        for (int n = 0; n<thecanvasextent.Length; n++)
        {
            if (thecanvas[n]==cv)
            {
                return thecanvasextent[n];
            }
        }
        return new Vector2(800, 600);
    }

    /// <summary>
    /// Steps of 100 on both axes, with the 400 width floor capping how far it zooms in.
    /// </summary>
    public void zoomin()
    {
        zoomchanged = true;
        for (int n = 0; n<thecanvas.Length; n++)
        {
            Vector2 sz = thecanvas[n].GetComponent<CanvasScaler>().referenceResolution;
            if (sz.x>400)
            {
                sz.x -= 100;
                sz.y -= 100;
            }
            thecanvasextent[n] = sz;
            thecanvas[n].GetComponent<CanvasScaler>().referenceResolution = sz;
        }
        savezoom();
    }

    /// <summary>
    /// Zooming out has no upper limit.
    /// </summary>
    public void zoomout()
    {
        zoomchanged = true;
        for (int n = 0; n<thecanvas.Length; n++)
        {
            Vector2 sz = thecanvas[n].GetComponent<CanvasScaler>().referenceResolution;
            sz.x += 100;
            sz.y += 100;
            thecanvasextent[n] = sz;
            thecanvas[n].GetComponent<CanvasScaler>().referenceResolution = sz;
        }
        savezoom();
    }

    /// <summary>
    /// Keys combine scene name, canvas index and axis, so each canvas of each scene keeps its own
    /// zoom; reordering thecanvas would swap the saved values.
    /// </summary>
    public void savezoom()
    {
        for (int n = 0; n<thecanvas.Length; n++)
        {
            Vector2 sz = thecanvas[n].GetComponent<CanvasScaler>().referenceResolution;
            PlayerPrefs.SetFloat(SceneManager.GetActiveScene().name + n.ToString() + "zoomx", sz.x);
            PlayerPrefs.SetFloat(SceneManager.GetActiveScene().name + n.ToString() + "zoomy", sz.y);
        }
    }

    /// <summary>
    /// Keeps each canvas's current resolution when nothing is saved.
    /// </summary>
    public void loadzoom()
    {
        for (int n = 0; n<thecanvas.Length; n++)
        {
            Vector2 sz = thecanvas[n].GetComponent<CanvasScaler>().referenceResolution;
            sz.x = PlayerPrefs.GetFloat(SceneManager.GetActiveScene().name + n.ToString() + "zoomx", sz.x);
            sz.y = PlayerPrefs.GetFloat(SceneManager.GetActiveScene().name + n.ToString() + "zoomy", sz.y);
            thecanvasextent[n] = sz;
            thecanvas[n].GetComponent<CanvasScaler>().referenceResolution = sz;
        }
    }
}

/*
 * Holds the text fields and figures for one show row in a statistics list, and passes the row's
 * button presses to a mainstats object along with the row's index, so the row itself holds no
 * logic.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using TMPro;

public class oneshowitemref : MonoBehaviour
{
    public TMP_Text showname;
    public TMP_Text hour;
    public TMP_Text room;
    public TMP_Text places;
    public TMP_Text repas;
    public TMP_Text boissons;
    public TMP_Text amount;
    public TMP_Text averageamount;
    /// <summary>
    /// Index that both button handlers below send to mainstats.
    /// </summary>
    public int pos;
    public double damount;
    public int nplaces;
    public int nrepas;
    public int nboissons;
    public int showid;
    public int dirtycount;
    public int scancount;
    public GameObject status;
    public Image[] statimgs;
    public mainstats ms;

    public void oneditstat()
    {
        ms.oneditstat(pos);
    }
    public void openshow()
    {
        ms.openshow(pos);
    }
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

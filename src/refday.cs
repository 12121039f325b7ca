/*
 * Day cell of the planning calendar: it keeps its date and widgets and passes its three clicks,
 * with that date, to tp.
 */
using System;
using UnityEngine;

using TMPro;

public class refday : MonoBehaviour
{
    public TMP_Text daynum;
    public TMP_Text infos;
    public DateTime dt;
    public theplaning tp;
    public GameObject flag1;
    public GameObject flag2;
    public GameObject addbutton;
    public GameObject addeventbutton;

    public void onclick()
    {
        tp.ondayselect(dt);
    }
    public void onadd()
    {
        tp.onaddshow(dt);
    }
    public void onaddevent()
    {
        tp.onaddevent(dt);
    }
}

/*
 * Date-time picker panel: dt is shown in dttxt in French format, refreshed when the object is
 * enabled and after each onadd step; onok and oncancel hide the panel first, then raise their
 * event if anyone subscribed.
 */
using System;
using System.Globalization;
using UnityEngine;

using TMPro;

public class dtpicker : MonoBehaviour
{
    public DateTime dt;
    public TMP_Text dttxt;
    public delegate void _OnOk();
    public delegate void _OnCancel();
    public event _OnOk OnOk;
    public event _OnCancel OnCancel;

    void OnEnable()
    {
        refresh();
    }
    void refresh()
    {
        dttxt.text = dt.ToString(new CultureInfo("fr-FR"));
    }
    public void onadd(int minutes)
    {
        dt = dt.AddMinutes(minutes);
        refresh();
    }
    public void onok()
    {
        gameObject.SetActive(false);
        if (OnOk != null)
            OnOk();
    }
    public void oncancel()
    {
        gameObject.SetActive(false);
        if (OnCancel != null)
            OnCancel();
    }
}

/*
 * Backs one payment-method row: the all button defers to printandpay with the row's ypos, the plus
 * button adds fixedvalue to the typed amount, and the zero button clears it.
 */
using System;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using TMPro;

public class paymethodref : MonoBehaviour
{
    public TMP_Text title;
    public TMP_InputField amount;
    public Image background;
    public TMP_Text eurotxt;
    public GameObject plusbutton;
    public double fixedvalue;
    public int pos;
    public int ypos;
    public printandpay pap;
    public void onall()
    {
        pap.onall(ypos);
    }
    public void onadd()
    {
        if(fixedvalue > 0)
        {
            double v = 0;
            // Accepts a comma or a dot as decimal separator; on a failed parse v is 0, so "abc"
            // with fixedvalue 5 becomes "5.00".
            double.TryParse(amount.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out v);
            v = v + fixedvalue;
            amount.text = v.ToString("0.00");
        }
    }
    public void on0()
    {
        amount.text = "";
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

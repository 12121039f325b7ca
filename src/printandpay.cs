using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class printandpay : MonoBehaviour
{
    public double total;
    public List<paymethodref> pms = new List<paymethodref>();

    //puts on the row at ypos what is left of total after the other rows' amounts
    public void onall(int ypos)
    {
        double left = total;
        foreach (paymethodref pm in pms)
        {
            if (pm.ypos != ypos)
            {
                double v = 0;
                double.TryParse(pm.amount.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                left -= v;
            }
        }
        if (left < 0)
            left = 0;
        foreach (paymethodref pm in pms)
        {
            if (pm.ypos == ypos)
                pm.amount.text = left.ToString("0.00");
        }
    }
}

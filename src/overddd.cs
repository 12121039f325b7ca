/*
 * Adjusts a dropdown's open list once each time this object is enabled: Update waits until the
 * parent has a Dropdown with at least five children, then moves the first grandchild's rect up in
 * proportion to the selected value.
 */
using UnityEngine;
using UnityEngine.UI;

public class overddd : MonoBehaviour
{
    bool pleaseinitddpos;
    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnEnable()
    {
        pleaseinitddpos = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(pleaseinitddpos && transform.parent)
        {
            Dropdown dd;
            dd = transform.parent.GetComponent<Dropdown>();
            if (dd)
            {
                int count = dd.options.Count;
                if(dd.transform.childCount >= 5)
                {
                    pleaseinitddpos = false;
                    RectTransform rt = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();


                    // Example: a rect 300 high with 6 options gives an offset of 50, so value 2
                    // moves it up by 2 × 60 = 120.
                    float offset = rt.sizeDelta.y / count;
                    float pos = dd.value * (offset + 10f);
                    rt.position = new Vector2(rt.position.x, rt.position.y + pos);

                }
            }

            
        }
    }
}

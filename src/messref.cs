using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using TMPro;

public class messref : MonoBehaviour
{
    public TMP_Text messtxt;
    public int pos;
    public int showid;
    public theplaning plan;

    public void edit()
    {
        plan.onedit(showid);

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

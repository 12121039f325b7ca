/*
 * Task list row: it keeps the task id and widgets and forwards edits and status changes, with that
 * id and the dropdown's index, to mt.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class taskref : MonoBehaviour
{
    public int taskid;
    public TMP_Text title;
    public TMP_Text desc;
    public TMP_Text infos;
    public TMP_Dropdown status;
    public Image bkg;
    public maintasks mt;

    public void onedit()
    {
        mt.onedittask(taskid);
    }
    public void onstatuschange()
    {
        mt.onstatuschange(taskid, status.value);
    }
}

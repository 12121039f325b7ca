/*
 * Row actions by position in items: openshow hands the row's showid to theplaning.editshowid, then
 * adds scene 2; oneditstat flips the row's status visibility.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class mainstats : MonoBehaviour
{
    public List<oneshowitemref> items = new List<oneshowitemref>();

    public void openshow(int pos)
    {
        theplaning.editshowid = items[pos].showid;
        SceneManager.LoadScene(2, LoadSceneMode.Additive);
    }
    public void oneditstat(int pos)
    {
        items[pos].status.SetActive(!items[pos].status.activeSelf);
    }
}

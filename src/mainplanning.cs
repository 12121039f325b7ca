/*
 * Loads and edits the signed-in owner's planning calendar. Start fetches shows, rooms, users and
 * calendar entries in a chain of requests through the shared pcloud object. Each success handler
 * parses its reply, detaches itself and subscribes the next step, and any error ends the chain.
 * Update resizes the canvas for the orientation and runs deferred refreshes through countdown
 * counters. The event panel adds a new entry or edits or clears the one picked by
 * cureditcalandaritem, with dates read and written in fr-FR form.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net.Mail;
using System;

using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Globalization;


public class mainplanning : MonoBehaviour
{
    /// <summary>
    /// Countdown set to 1 once calendar data is parsed; Update decrements it and calls plan.refresh
    /// when it reaches zero.
    /// </summary>
    int pleasefillcalendar;
    public pcloud cloud;
    public theplaning plan;
    public Vector2 cse;
    /// <summary>
    /// Static countdown that add and update successes raise. Update decrements it once per frame
    /// and reloads only when it reaches 0, so two bumps before a frame give one reload two frames
    /// later.
    /// </summary>
    public static int pleaserefresh;
    public CanvasScaler cs;
    public thezoom tz;

    public GameObject calendareventpanel;
    public Toggle alldaylong;
    public TMP_InputField desc;
    public TMP_InputField datetime;
    public TMP_InputField duration;
    public GameObject dateandtimetext;
    public GameObject datetext;
    public GameObject durationtext;
    public GameObject durationif;
    public GameObject removecalandareventbutton;
    public GameObject validatebutton;

    public bool addnewcalendarevent;
    public int cureditcalandaritem;
    public GameObject datetimepicker;



    /// <summary>
    /// Second step of the load chain. Its own handlers are detached before the rooms handlers are
    /// attached, so cloud's events hold only one pair of handlers at a time.
    /// </summary>
    public void ongetshowsuccess(string s)
    {
	       cloud.OnSuccess-=new pcloud._OnSuccess(ongetshowsuccess);
	       cloud.OnError-=new pcloud._OnError(ongetshowerror);
	
	       cloud.parseshows(s);


        cloud.OnSuccess+=new pcloud._OnSuccess(ongetroomssuccess);
        cloud.OnError+=new pcloud._OnError(ongetroomserror);
        // A negative return is handled as a request that did not start, so the handlers are
        // removed again and the chain ends here.
        if(cloud.getrooms(login.loginowner,false)<0)
        {
            cloud.OnSuccess-=new pcloud._OnSuccess(ongetroomssuccess);
            cloud.OnError-=new pcloud._OnError(ongetroomserror);
            return;
        }

    }
    /// <summary>
    /// A failed shows request only detaches its handlers and does not continue to rooms, users or
    /// calendar.
    /// </summary>
    public void ongetshowerror(string s)
    {

        cloud.OnSuccess-=new pcloud._OnSuccess(ongetshowsuccess);
        cloud.OnError-=new pcloud._OnError(ongetshowerror);
    }


    /// <summary>
    /// Third step: parses rooms, then asks for the owner's users.
    /// </summary>
    public void ongetroomssuccess(string s)
    {
        cloud.parserooms(s);

        cloud.OnSuccess-=new pcloud._OnSuccess(ongetroomssuccess);
        cloud.OnError-=new pcloud._OnError(ongetroomserror);


        cloud.OnSuccess+=new pcloud._OnSuccess(ongetuserssuccess);
        cloud.OnError+=new pcloud._OnError(ongetusererror);



        if(cloud.getusers(login.loginowner)<0)
        {
            cloud.OnSuccess-=new pcloud._OnSuccess(ongetuserssuccess);
            cloud.OnError-=new pcloud._OnError(ongetusererror);
            return;
        }


    }

    public void ongetusererror(string s)
    {
        cloud.OnSuccess-=new pcloud._OnSuccess(ongetuserssuccess);
        cloud.OnError-=new pcloud._OnError(ongetusererror);
    }

    /// <summary>
    /// Fourth step: parses users, then asks for the calendar entries.
    /// </summary>
    public void ongetuserssuccess(string s)
    {
        cloud.parseusers(s);
        cloud.OnSuccess-=new pcloud._OnSuccess(ongetuserssuccess);
        cloud.OnError-=new pcloud._OnError(ongetusererror);


        cloud.OnSuccess+=new pcloud._OnSuccess(ongetcalendarsuccess);
        cloud.OnError+=new pcloud._OnError(ongetcalendarerror);



        if(cloud.getcalendar(login.loginowner,false)<0)
        {
            cloud.OnSuccess-=new pcloud._OnSuccess(ongetcalendarsuccess);
            cloud.OnError-=new pcloud._OnError(ongetcalendarerror);
            return;
        }


    }

    public void ongetcalendarerror(string s)
    {
        cloud.OnSuccess-=new pcloud._OnSuccess(ongetcalendarsuccess);
        cloud.OnError-=new pcloud._OnError(ongetcalendarerror);
    }

    /// <summary>
    /// Last step: entries are sorted by date before the planning view is filled on the next Update.
    /// </summary>
    public void ongetcalendarsuccess(string s)
    {
        cloud.parsecalendars(s);
        cloud.sortcalendarbydate();




        cloud.OnSuccess-=new pcloud._OnSuccess(ongetcalendarsuccess);
        cloud.OnError-=new pcloud._OnError(ongetcalendarerror);



        pleasefillcalendar=1;
    }



    public void ongetroomserror(string s)
    {

        cloud.OnSuccess-=new pcloud._OnSuccess(ongetroomssuccess);
        cloud.OnError-=new pcloud._OnError(ongetroomserror);
    }


    /// <summary>
    /// Starts the load chain with the shows request. Start and the pleaserefresh countdown both
    /// call it.
    /// </summary>
    void refresh()
    {

	                cloud.OnSuccess +=new pcloud._OnSuccess(ongetshowsuccess);
	        cloud.OnError +=new pcloud._OnError(ongetshowerror);



        if(cloud.getshows(login.loginowner,false)<0)
        {
                cloud.OnSuccess-=new pcloud._OnSuccess(ongetshowsuccess);
        cloud.OnError-=new pcloud._OnError(ongetshowerror);
                return;
        }
    


    }

    // Use this for initialization
    void Start()
    {

        // Keeps the scaler's design resolution as the initial canvas extents before Update
        // overwrites it.
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;


        refresh();

    }

    // Update is called once per frame
    void Update()
    {

        // In landscape the full canvas extents become the reference resolution. In portrait cse
        // keeps half the width and the height, and the reference becomes that full width by 600.
        // For example, extents of 800x1200 give cse 400x1200 and a reference of 800x600.
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            cse =tz.getcanvasextents(cs.GetComponent<Canvas>());
            cs.referenceResolution =cse;
        }
        else
        {
            Vector2 pp=tz.getcanvasextents(cs.GetComponent<Canvas>());
            cse =new Vector2(pp.x/2.0f,pp.y);
            cs.referenceResolution =new Vector2(cse.x*2,600);
        }

        if (pleaserefresh > 0)
        {
            pleaserefresh--;
            if (pleaserefresh == 0)
            {
                refresh();
            }
        }
        // Filling the view waits for the next frame after the calendar reply has been parsed.
        if (pleasefillcalendar > 0)
        {
            pleasefillcalendar--;
            if (pleasefillcalendar == 0)
                plan.refresh();
        }
    }

    public void onback()
    {
        SceneManager.LoadScene(1);
    }


    public void oncancelcalendarevent()
    {
        calendareventpanel.SetActive(false);
    }

    /// <summary>
    /// A successful add closes the panel and schedules a full reload through pleaserefresh.
    /// </summary>
    public void onaddcalendarok(string s)
    {
	       cloud.OnSuccess-=new pcloud._OnSuccess(onaddcalendarok);
	       cloud.OnError-=new pcloud._OnError(onaddcalendarerror);
	
        calendareventpanel.SetActive(false);
	       pleaserefresh++;
    }
    public void onaddcalendarerror(string s)
    {
        cloud.OnSuccess-=new pcloud._OnSuccess(onaddcalendarok);
        cloud.OnError-=new pcloud._OnError(onaddcalendarerror);

    }


    public void onupdatecalendarok(string s)
    {
        cloud.OnSuccess-=new pcloud._OnSuccess(onupdatecalendarok);
        cloud.OnError-=new pcloud._OnError(onupdatecalendarerror);

        calendareventpanel.SetActive(false);
        pleaserefresh++;
    }
    public void onupdatecalendarerror(string s)
    {
        cloud.OnSuccess-=new pcloud._OnSuccess(onupdatecalendarok);
        cloud.OnError-=new pcloud._OnError(onupdatecalendarerror);

    }

    /// <summary>
    /// Copies the panel fields into an entry. In edit mode it changes the cached entry in
    /// p_calendars before sending it, so the local copy differs from the server until the reload.
    /// If the id is not found, nothing is sent and the panel stays open.
    /// </summary>
    public void onvalidatecalendarevent()
    {
        if(!addnewcalendarevent)
        {

            int pos=cloud.getcalendarposfromid(cureditcalandaritem);
            if(pos>=0)
            {
                cloud.p_calendars[pos].cat="";
                cloud.p_calendars[pos].desc=desc.text;
                // A failed parse leaves dt at DateTime.MinValue. The validate button is only shown
                // after this same parse succeeds.
                DateTime.TryParse(datetime.text,new CultureInfo("fr-FR"), DateTimeStyles.None,out cloud.p_calendars[pos].dt);

                // An all-day event is stored with duration 0. Otherwise text that will not parse
                // as an integer also gives 0.
                if(alldaylong.isOn==true)
                {
                    cloud.p_calendars[pos].duration=0;
                }
                else
                {
                    int.TryParse(duration.text,out cloud.p_calendars[pos].duration);
                }


                cloud.OnSuccess+=new pcloud._OnSuccess(onupdatecalendarok);
                cloud.OnError+=new pcloud._OnError(onupdatecalendarerror);
                if(cloud.updatecalendar(cloud.p_calendars[pos],login.loginowner)<0)
                {
                    cloud.OnSuccess-=new pcloud._OnSuccess(onupdatecalendarok);
                    cloud.OnError-=new pcloud._OnError(onupdatecalendarerror);

                    return;
                }



            }
        }
        else
        {
            // A new entry is built with an empty category and only description, date and duration
            // set.
            pcloud.p_calendar cc=new pcloud.p_calendar();

            cc.cat="";
            cc.desc=desc.text;
            DateTime.TryParse(datetime.text,new CultureInfo("fr-FR"), DateTimeStyles.None,out cc.dt);

            if(alldaylong.isOn==true)
            {
                cc.duration=0;
            }
            else
            {
                int.TryParse(duration.text,out cc.duration);
            }


            cloud.OnSuccess+=new pcloud._OnSuccess(onaddcalendarok);
            cloud.OnError+=new pcloud._OnError(onaddcalendarerror);
            if(cloud.addcalendar(cc,login.loginowner)<0)
            {
                cloud.OnSuccess-=new pcloud._OnSuccess(onaddcalendarok);
                cloud.OnError-=new pcloud._OnError(onaddcalendarerror);

            }

        }
    }

    /// <summary>
    /// Removal is an update of the cached entry with its description cleared, and it reuses the
    /// update handlers. The panel closes at once, whether or not the request starts.
    /// </summary>
    public void ondeletecalendarevent()
    {
        int pos=cloud.getcalendarposfromid(cureditcalandaritem);
        if(pos>=0)
        {

            cloud.OnSuccess+=new pcloud._OnSuccess(onupdatecalendarok);
            cloud.OnError+=new pcloud._OnError(onupdatecalendarerror);
            cloud.p_calendars[pos].desc="";
            if(cloud.updatecalendar(cloud.p_calendars[pos],login.loginowner)<0)
            {
                cloud.OnSuccess-=new pcloud._OnSuccess(onupdatecalendarok);
                cloud.OnError-=new pcloud._OnError(onupdatecalendarerror);

            }


        }
        calendareventpanel.SetActive(false);
    }
    /// <summary>
    /// Shows either the date-only or the date-and-time labels, plus duration, to match the all-day
    /// toggle. Delete is shown only when editing, and validate only when the description is not
    /// empty and the date parses in fr-FR.
    /// </summary>
    public void refreshcalendareventuis()
    {
        dateandtimetext.SetActive(!alldaylong.isOn);
        datetext.SetActive(alldaylong.isOn);
        durationtext.SetActive(!alldaylong.isOn);
        durationif.SetActive(!alldaylong.isOn);
        removecalandareventbutton.SetActive(!addnewcalendarevent);

        DateTime dt;
        validatebutton.SetActive(desc.text.Length>0
                                        &&DateTime.TryParse(datetime.text,new CultureInfo("fr-FR"), DateTimeStyles.None,out dt));
    }

    /// <summary>
    /// Reformats the current date text to match the toggle: only day/month/year when all-day, or
    /// the full fr-FR date and time otherwise. Text that does not parse is left unchanged.
    /// </summary>
    public void ontogglealldaylong()
    {
        if(alldaylong.isOn==true)
        {
            DateTime dt;
            if(DateTime.TryParse(datetime.text,new CultureInfo("fr-FR"), DateTimeStyles.None,out dt))
            {
                datetime.text=dt.ToString("dd/MM/yyyy", new CultureInfo("fr-FR"));
            }
        }
        else
        {
            DateTime dt;
            if(DateTime.TryParse(datetime.text,new CultureInfo("fr-FR"), DateTimeStyles.None,out dt))
            {
                datetime.text=dt.ToString(new CultureInfo("fr-FR"));
            }

        }
        refreshcalendareventuis();
    }



    /// <summary>
    /// Writes the picker's chosen value into the date field in the format the all-day toggle calls
    /// for, then detaches both picker handlers.
    /// </summary>
    private void ontpok()
    {
        if(alldaylong.isOn==true)
        {

            datetime.text=datetimepicker.GetComponent<dtpicker>().dt.ToString("dd/MM/yyyy", new CultureInfo("fr-FR"));
        }
        else
        {
            datetime.text=datetimepicker.GetComponent<dtpicker>().dt.ToString(new CultureInfo("fr-FR"));
        }

        datetimepicker.GetComponent<dtpicker>().OnOk-=new dtpicker._OnOk(ontpok);
        datetimepicker.GetComponent<dtpicker>().OnCancel-=new dtpicker._OnCancel(ontpcancel);

    }
    private void ontpcancel()
    {
        datetimepicker.GetComponent<dtpicker>().OnOk-=new dtpicker._OnOk(ontpok);
        datetimepicker.GetComponent<dtpicker>().OnCancel-=new dtpicker._OnCancel(ontpcancel);
    }
    /// <summary>
    /// Seeds the picker from the current field text, which gives DateTime.MinValue if it does not
    /// parse, attaches the OK and cancel handlers, then shows the picker.
    /// </summary>
    public void opendatetimepicker()
    {
        DateTime.TryParse(datetime.text,new CultureInfo("fr-FR"), DateTimeStyles.None,out datetimepicker.GetComponent<dtpicker>().dt);
        datetimepicker.GetComponent<dtpicker>().OnOk+=new dtpicker._OnOk(ontpok);
        datetimepicker.GetComponent<dtpicker>().OnCancel+=new dtpicker._OnCancel(ontpcancel);

        datetimepicker.SetActive(true);
    }
}

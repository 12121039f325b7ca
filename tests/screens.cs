/*
 * Builds three scenes with fixture.scene and drives their handlers directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class screens
{
    [Fact]
    public void mainstats_item_opens_its_show_and_shows_then_hides_its_status()
    {
        fixture.scene(scenes.mainstatsscene);
        oneshowitemref item = fixture.find<oneshowitemref>("show2");
        item.openshow();
        // Opening the item stores its show id and loads scene 2 on top; oneditstat shows only this
        // item's status, and a second call hides it.
        Assert.Equal((2, "2 Additive"), (theplaning.editshowid, SceneManager.lastload));
        item.oneditstat();
        Assert.True(item.status.activeSelf);
        Assert.False(fixture.find<oneshowitemref>("show1").status.activeSelf);
        item.oneditstat();
        Assert.False(item.status.activeSelf);
    }

    [Fact]
    public void payment_rows_add_empty_and_take_what_is_left()
    {
        fixture.scene(scenes.printandpayscene);
        paymethodref cash = fixture.find<paymethodref>("pm1"), card = fixture.find<paymethodref>("pm2"), cv = fixture.find<paymethodref>("pm3");
        cv.onadd();
        cv.onadd();
        cash.onadd();
        // The expected 17.50 implies a total of 50: the comma in 12,5 is read as a point, so the
        // first row takes 50 - 12.5 - 20.
        Assert.Equal(("20.00", ""), (cv.amount.text, cash.amount.text));
        card.amount.text = "12,5";
        cash.onall();
        Assert.Equal("17.50", cash.amount.text);
        cv.on0();
        Assert.Equal("", cv.amount.text);
        card.amount.text = "60";
        cash.onall();
        // card alone exceeds the total, so the negative rest is set to 0.00.
        Assert.Equal("0.00", cash.amount.text);
    }

    [Fact]
    public void dropdown_list_opens_on_the_selected_option_once()
    {
        fixture.scene(scenes.stats);
        Dropdown dd = fixture.find<Dropdown>("dropdown");
        dd.value = 2;
        dd.Show();
        Transform content = player.find("dropdown/Dropdown List/Viewport/Content").transform;
        Loop.RunFrame();
        // The list scrolls to the selected option on the first frame and stays there on the next.
        Assert.Equal(80f, content.position.y);
        Loop.RunFrame();
        Assert.Equal(80f, content.position.y);
    }
}

/*
 * Drives the app through text input lines passed to Host.Run, then checks the values dictionary of
 * preset instance 0 and which objects the scene holds. Each test starts the host on the loopback
 * port of the base class's socket, and the base class destroys every GameObject afterwards, so
 * tabs, circles and toggles from one test do not reach the next.
 */
using System.Collections.Generic;
using System.Linq;
using ConductorConnect;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

// The app, driven through the example's scene and input lines
public class AppTests : ConductorTest
{
    /// <summary>
    /// Read once in the constructor; the tests check it after each Run without fetching it again,
    /// so they rely on it being the dictionary the app writes into.
    /// </summary>
    private readonly Dictionary<string, double> values;

    public AppTests()
    {
        Assert.True(Host.Start("127.0.0.1", Port.ToString()));
        values = Sender.getPresetInstance(0);
    }

    /// <summary>
    /// The button's resting colour, compared with the app's highlight colour to tell which tab is
    /// selected.
    /// </summary>
    private static Color TabColor(string name)
    {
        return GameObject.Find(name).GetComponent<Button>().colors.normalColor;
    }

    [Fact]
    public void Start_BuildsTabsAndSettings_PutsControlsAtMinus100_AndGivesAndroidId()
    {
        foreach (string name in new[] { "0:0", "0:1", "0:2", "1:0", "1:1", "1:2", "Settings" })
        {
            Assert.NotNull(GameObject.Find(name));
        }
        // Only keys starting with button_ or slider_ count; all sixteen start at -100, the value a
        // released button goes back to in Buttons_DownSets100_UpSetsMinus100.
        string[] controls = values.Keys.Where(name => name.StartsWith("button_") || name.StartsWith("slider_")).ToArray();
        Assert.Equal(16, controls.Length);
        Assert.All(controls, name => Assert.Equal(-100, values[name]));
        Assert.NotEqual(0, Sender.getPresetInstanceAndroidID(0));
    }

    [Fact]
    public void Touchpad_EachHalfSetsItsSide_HeldAtTheMiddle_AndCirclesGoOnLift()
    {
        // Baseline before any touch: each finger down adds one circle image, and lifting every
        // finger must bring the count back to it.
        int images = Object.FindObjectsOfType<Image>().Length;
        Host.Run("touch 240 810");
        // A line lists x and y for every finger down; this one keeps the first finger and adds a
        // second on the right.
        Host.Run("touch 240 810 1680 1080");
        Assert.Equal(new[] { -50.0, 50, 50, 100 }, new[] { values["touchPos_L_x"], values["touchPos_L_y"], values["touchPos_R_x"], values["touchPos_R_y"] });
        Assert.Equal(images + 2, Object.FindObjectsOfType<Image>().Length);

        // The left finger moves to x 1200, past the right-hand finger's start, yet it still drives
        // the left side, and touchPos_L_x reads 100.
        Host.Run("touch 1200 540 1680 1080");
        Assert.Equal(100, values["touchPos_L_x"]);

        // A bare touch line means no fingers down; the count is only checked after two such lines.
        Host.Run("touch");
        Host.Run("touch");
        Assert.Equal(images, Object.FindObjectsOfType<Image>().Length);
    }

    [Fact]
    public void TabsAndSliders_TabShowsItsSideAndHighlights_SliderSetsValueUpTo100()
    {
        Host.Run("click 0:1");
        Assert.NotNull(GameObject.Find("slider_L_1"));
        Assert.Null(GameObject.Find("slider_R_1"));
        Color highlight = Object.FindObjectsOfType<CCAndroid>()[0].highlightColor;
        Assert.Equal(highlight, TabColor("0:1"));
        Assert.NotEqual(highlight, TabColor("0:0"));

        Host.Run("slide slider_L_3 42.5");
        Assert.Equal(42.5, values["slider_L_3"]);
        // 101 is past the range, so the stored value stops at 100.
        Host.Run("slide slider_L_3 101");
        Assert.Equal(100, values["slider_L_3"]);
    }

    [Fact]
    public void Buttons_DownSets100_UpSetsMinus100()
    {
        Host.Run("click 1:2");
        Host.Run("down button_R_4");
        Assert.Equal(100, values["button_R_4"]);
        Host.Run("up button_R_4");
        Assert.Equal(-100, values["button_R_4"]);
    }

    [Fact]
    public void Settings_DisablesTabsAndShowsSensorToggle_ApplyBringsBackLastViews()
    {
        Host.Run("click 0:1");
        Host.Run("click 1:2");
        Host.Run("click Settings");
        Assert.Null(GameObject.Find("slider_L_1"));
        Assert.Null(GameObject.Find("button_R_1"));
        Assert.NotNull(GameObject.Find("SensorToggle(Clone)"));
        Assert.Equal("Apply", GameObject.Find("Settings").GetComponentInChildren<Text>().text);

        Host.Run("click 0:2");
        Assert.Null(GameObject.Find("button_L_1"));

        Host.Run("click Settings");
        Assert.NotNull(GameObject.Find("slider_L_1"));
        Assert.NotNull(GameObject.Find("button_R_1"));
        Assert.Null(GameObject.Find("SensorToggle(Clone)"));
    }

    [Fact]
    public void MotionSensors_WrittenOnlyWithToggleOn_AndRotationResetsToZero()
    {
        Host.Run("heading 90");
        for (int i = 0; i < 10; i++)
        {
            Host.Run("tilt 3 0 4");
        }
        Assert.Equal(0, values["acceleration_x"]);
        Assert.Equal(0, values["compass"]);

        Host.Run("click Settings");
        Host.Run("click SensorToggle(Clone)");
        for (int i = 0; i < 10; i++)
        {
            Host.Run("tilt 3 0 4");
        }
        // 60 and 80 are 20 times the tilt's 3 and 4, and the compass reads -50 from the heading
        // given before the toggle was on.
        Assert.Equal(60, values["acceleration_x"], 3);
        Assert.Equal(0, values["acceleration_y"], 3);
        Assert.Equal(80, values["acceleration_z"], 3);
        Assert.Equal(-50, values["compass"], 3);

        Host.Run("attitude 0 0.3826834 0 0.9238795");
        Assert.NotEqual(0, values["rot_x"], 3);
        Host.Run("down RotSettings");
        Assert.Equal(0, values["rot_x"], 3);
        Assert.Equal(0, values["rot_y"], 3);
        Assert.Equal(0, values["rot_z"], 3);
    }
}

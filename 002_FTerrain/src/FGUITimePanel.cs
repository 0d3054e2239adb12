/*
 * Edits the in-game date, time and location of FTimeOfDay through text boxes and a cycle-speed
 * slider. On show, handlers are subscribed once and the boxes are filled from FTimeOfDay. Each
 * text handler checks input as it changes: a valid value sets that field's changed flag, and
 * unparseable input is replaced with the current value. On hide, SetData re-validates and writes
 * back only the flagged fields, provided the scenario allows daytime changes. The slider is
 * different: it is applied to FTimeOfDay immediately.
 */
using UnityEngine;

public class FGUITimePanel : FGUIGeneralSubPanel {
    public dfTextbox hour_in;
    /// <summary>
    /// Each changed flag is set by its box's handler when the text is valid; SetData writes back
    /// only flagged fields.
    /// </summary>
    bool hourChanged;
    public dfTextbox min_in;
    bool minChanged;
    public dfTextbox year_in;
    bool yearChanged;
    public dfTextbox month_in;
    bool monthChanged;
    public dfTextbox day_in;
    bool dayChanged;
    public dfTextbox lat_in;
    bool latChanged;
    public dfTextbox lon_in;
    bool lonChanged;
    public dfSlider cycleSpeed_in;
    public dfLabel cycleSpeed_disp;
    public dfLabel dayLengthInMinutes_disp;

    /// <summary>
    /// ShowSubPanel runs on every show, so this stops handlers being subscribed more than once.
    /// </summary>
    private bool eventsRegistered;

    public override void ShowSubPanel() {
        // Handlers are subscribed and the boxes filled before the base show.
        RegisterEvents();
        UpdateData();
        base.ShowSubPanel();
    }

    public override void HideSubPanel() {
        base.HideSubPanel();

        // Values are committed after the panel is hidden.
        SetData();
    }

    void RegisterEvents() {
        if (eventsRegistered) {
            return;
        }

        if (hour_in != null) {
            hour_in.TextChanged += HourUpdate;
        }

        if (min_in != null) {
            min_in.TextChanged += MinutesUpdate;
        }

        if (month_in != null) {
            month_in.TextChanged += MonthUpdate;
        }

        if (day_in != null) {
            day_in.TextChanged += DayUpdate;
        }

        if (lat_in != null) {
            lat_in.TextChanged += LatitudeUpdate;
        }

        if (lon_in != null) {
            lon_in.TextChanged += LongitudeUpdate;
        }

        if (year_in != null) {
            year_in.TextChanged += YearUpdate;
        }

        if (cycleSpeed_in != null) {
            cycleSpeed_in.ValueChanged += DayTimeCycleSpeedUpdate;
        }

        eventsRegistered = true;
    }

    void DeRegisterEvents() {
        if (hour_in != null) {
            hour_in.TextChanged -= HourUpdate;
        }

        if (min_in != null) {
            min_in.TextChanged -= MinutesUpdate;
        }

        if (month_in != null) {
            month_in.TextChanged -= MonthUpdate;
        }

        if (day_in != null) {
            day_in.TextChanged -= DayUpdate;
        }

        if (lat_in != null) {
            lat_in.TextChanged -= LatitudeUpdate;
        }

        if (lon_in != null) {
            lon_in.TextChanged -= LongitudeUpdate;
        }

        if (year_in != null) {
            year_in.TextChanged -= YearUpdate;
        }
    }

    void UpdateData() {
        Debug.Log("FGUITimePanel UpdateData");
        // Hour, minute, month, day, latitude and longitude flags are cleared here before the boxes
        // are refilled.
        hourChanged = false;
        minChanged = false;
        monthChanged = false;
        dayChanged = false;
        latChanged = false;
        lonChanged = false;

        if (FTimeOfDay.instance != null) {
            if (hour_in != null) {
                hour_in.Text = string.Empty + FTimeOfDay.instance.GetHour();
            }

            if (min_in != null) {
                min_in.Text = string.Empty + FTimeOfDay.instance.GetMinutes();
            }

            if (month_in != null) {
                month_in.Text = string.Empty + FTimeOfDay.instance.GetMonth();
            }

            if (day_in != null) {
                day_in.Text = string.Empty + FTimeOfDay.instance.GetDay();
            }

            if (cycleSpeed_disp != null) {
                cycleSpeed_disp.Text = string.Empty + FTools.RoundFloat(FTimeOfDay.instance.GetDayTimeCycleSpeed(), 1) + " X";
            }

            if (dayLengthInMinutes_disp != null) {
                dayLengthInMinutes_disp.Text = string.Empty + FTimeOfDay.instance.GetLengthOfDayInMinutes() + " m";
            }

            if (year_in != null) {
                year_in.Text = string.Empty + FTimeOfDay.instance.GetYear();
            }
        }
    }

    void SetData() {
        // When the scenario forbids daytime changes, nothing is written and all edits are dropped.
        if (!MainController.scenarioSettings.allowDaytimeChange) {
            Debug.LogError("FGUITimePanel SetData ERROR, game mode doesn't allow it");
            return;
        }

        string tgt = string.Empty;

        int val = 0;

        if (hour_in != null && hourChanged) {
            tgt = hour_in.Text;
            // The text is parsed and range-checked again because it may have changed after the
            // flag was set.
            if (int.TryParse(tgt, out val) && val >= 0 && val < 24) {
                if (FTimeOfDay.instance != null) {
                    FTimeOfDay.instance.SetHour(val);
                }
            } else {
                Debug.LogError("Could not set hour, shit happened");
            }
        } else {
            // Reached whenever the hour was not flagged, including normal closes with no edit.
            Debug.Log("hour_in == null || hourChanged " + hourChanged);
        }

        if (min_in != null && minChanged) {
            tgt = min_in.Text;
            if (int.TryParse(tgt, out val) && val >= 0 && val < 60) {
                if (FTimeOfDay.instance != null) {
                    FTimeOfDay.instance.SetMinutes(val);
                }
            } else {
                Debug.LogError("Could not set hour, shit happened");
            }
        }

        if (month_in != null && monthChanged) {
            tgt = month_in.Text;
            if (int.TryParse(tgt, out val)) {
                if (val >= 1 && val <= 12) {
                    if (FTimeOfDay.instance != null) {
                        FTimeOfDay.instance.SetMonth(val);
                    }
                }
            }
        }

        if (day_in != null && dayChanged) {
            // 31 is used when FTimeOfDay is missing. Month is committed earlier in this method, so
            // the limit is read after any SetMonth call in this pass.
            int dInMonth = 31;
            if (FTimeOfDay.instance != null) {
                dInMonth = FTimeOfDay.instance.GetDaysOfCurrentMonth();
            }

            tgt = day_in.Text;
            if (int.TryParse(tgt, out val)) {
                // Out-of-range days are dropped silently. For example, day 31 is not written when
                // the current month reports 30 days.
                if (val >= 1 && val <= dInMonth) {
                    if (FTimeOfDay.instance != null) {
                        FTimeOfDay.instance.SetDay(val);
                    }
                }
            }
        }

        if (year_in != null && yearChanged) {
            tgt = year_in.Text;
            if (int.TryParse(tgt, out val)) {
                if (FTimeOfDay.instance != null) {
                    FTimeOfDay.instance.SetYear(val);
                }
            }
        }

        double dVal = 0.0;

        if (lat_in != null && latChanged) {
            // No range check here; LatitudeUpdate and LongitudeUpdate set the flag only for values
            // strictly inside ±90 and ±180.
            if (double.TryParse(lat_in.Text, out dVal) && FTimeOfDay.instance != null) {
                FTimeOfDay.instance.SetLatitude(dVal);
            }
        }

        if (lon_in != null && lonChanged) {
            if (double.TryParse(lon_in.Text, out dVal) && FTimeOfDay.instance != null) {
                FTimeOfDay.instance.SetLongitude(dVal);
            }
        }
    }

    void HourUpdate(dfControl cnt, string dt) {
        // Empty text is ignored, so clearing a box while typing doesn't snap it back.
        if (string.IsNullOrEmpty(dt)) {
            return;
        }

        int nV = 0;
        // Example: "25" fails the range, so the box is refilled with the current hour and the flag
        // is left as it was.
        if (int.TryParse(dt, out nV) && nV >= 0 && nV < 24) {
            hourChanged = true;
        } else {
            if (FTimeOfDay.instance != null) {
                hour_in.Text = string.Empty + FTimeOfDay.instance.GetHour();
            }
        }
    }

    void MinutesUpdate(dfControl cnt, string dt) {
        if (string.IsNullOrEmpty(dt)) {
            return;
        }

        int nV = 0;
        if (int.TryParse(dt, out nV) && nV >= 0 && nV < 60) {
            minChanged = true;
        } else {
            if (FTimeOfDay.instance != null) {
                min_in.Text = string.Empty + FTimeOfDay.instance.GetMinutes();
            }
        }
    }

    void YearUpdate(dfControl cnt, string dt) {
        if (string.IsNullOrEmpty(dt)) {
            return;
        }

        int nV = 0;
        if (int.TryParse(dt, out nV)) {
            yearChanged = true;
        } else {
            if (FTimeOfDay.instance != null) {
                year_in.Text = string.Empty + FTimeOfDay.instance.GetYear();
            }
        }
    }

    void MonthUpdate(dfControl cnt, string dt) {
        if (string.IsNullOrEmpty(dt)) {
            return;
        }

        int nV = 0;
        if (int.TryParse(dt, out nV) && nV >= 1 && nV <= 12) {
            monthChanged = true;
        } else {
            if (FTimeOfDay.instance != null) {
                month_in.Text = string.Empty + FTimeOfDay.instance.GetMonth();
            }
        }
    }

    void DayUpdate(dfControl cnt, string dt) {
        if (string.IsNullOrEmpty(dt)) {
            return;
        }

        int nV = 0;
        int dInMonth = 31;
        if (FTimeOfDay.instance != null) {
            dInMonth = FTimeOfDay.instance.GetDaysOfCurrentMonth();
        }

        // Checks against the days FTimeOfDay reports for the current month, or 31 without
        // FTimeOfDay. For example, "30" reverts when that count is 28.
        if (int.TryParse(dt, out nV) && nV >= 1 && nV <= dInMonth) {
            dayChanged = true;
        } else {
            if (FTimeOfDay.instance != null) {
                day_in.Text = string.Empty + FTimeOfDay.instance.GetDay();
            }
        }
    }

    void LatitudeUpdate(dfControl cnt, string dt) {
        if (string.IsNullOrEmpty(dt)) {
            return;
        }

        // Without FTimeOfDay the input is neither flagged nor reverted.
        if (FTimeOfDay.instance != null) {
            double nV = 0.0;
            if (double.TryParse(dt, out nV)) {
                // A number outside the range, such as 95, is neither flagged nor reverted, so the
                // box keeps showing it. Only text that won't parse is replaced with the current
                // latitude.
                if (nV < 90.0 && nV > -90.0) {
                    latChanged = true;
                }
            } else {
                lat_in.Text = string.Empty + FTimeOfDay.instance.GetLatitude();
            }
        }
    }

    void LongitudeUpdate(dfControl cnt, string dt) {
        if (string.IsNullOrEmpty(dt)) {
            return;
        }

        if (FTimeOfDay.instance != null) {
            double nV = 0.0;
            if (double.TryParse(dt, out nV)) {
                // As with latitude, a number outside ±180 stays in the box unflagged; only
                // unparseable text is reverted.
                if (nV < 180.0 && nV > -180.0) {
                    lonChanged = true;
                }
            } else {
                lon_in.Text = string.Empty + FTimeOfDay.instance.GetLongitude();
            }
        }
    }

    void DayTimeCycleSpeedUpdate(dfControl cnt, float vl) {
        if (FTimeOfDay.instance != null) {
            // The slider value is divided by its MaxValue before being passed: 5 on a slider with
            // MaxValue 10 sends 0.5. It takes effect at once, not at SetData, and both labels are
            // refreshed from FTimeOfDay.
            vl /= cycleSpeed_in.MaxValue;
            FTimeOfDay.instance.SetDayTimeCycleSpeed01(vl);


            if (dayLengthInMinutes_disp != null) {
                dayLengthInMinutes_disp.Text = string.Empty + FTimeOfDay.instance.GetLengthOfDayInMinutes() + " m";
            }

            if (cycleSpeed_disp != null) {
                cycleSpeed_disp.Text = string.Empty + FTools.RoundFloat(FTimeOfDay.instance.GetDayTimeCycleSpeed(), 1) + " X";
            }
        }
    }

    private void OnDestroy() {
        DeRegisterEvents();
    }
}

/*
 * Shows a paged mission briefing in a scroll panel, with Prev and Next buttons and an optional
 * start callback run from the last page. SetupInfos builds the title, destroys old pages and adds
 * the given page prefabs hidden, and ShowInfos resets to page 0 and opens the panel. Next and
 * Previous move actualPageId and the isLast flag, which ShowPage and UpdateButtons read. Events
 * are hooked in Awake and unhooked in OnDestroy. A single custom info control is swapped in by
 * AddCustomControl and destroyed when the game mode is destroyed.
 */
using UnityEngine;

public class FGUIMissionPanel : FGUIBasePanel
{
    public Vector2 contentPosition = new Vector2(20, 40);
    public dfLabel title;
    public dfButton prevButton;
    public dfButton nextButton;
    public dfScrollPanel displayPanel;
    public dfPanel[] pages;
    public dfPanel actualPage;
    public int actualPageId;
    public bool isLast;
    private string actualTitle;
    public FGameMode gameMode;
    public bool launchGameMode;
    public FDelegate onStartDelegate;
    /// <summary>
    /// Width source for the pages; it stays zero until displayPanel has been measured.
    /// </summary>
    private Vector2 displayPanelSize = Vector2.zero;
    private bool registered;
    protected dfControl customGameModeInfoPanel;

    protected virtual void Awake()
    {
        RegisterEvents();
    }

    protected virtual void OnDestroy()
    {
        DeregisterEvents();
    }

    private void RegisterEvents()
    {
        // The registered flag keeps repeat calls from adding the handlers twice.
        if (registered) return;

        displayPanel.ScrollPositionChanged += ScrollPositionChanged;
        GameController.onGameModeDestroy += GameModeDestroy;

        registered = true;
    }

    private void DeregisterEvents()
    {
        if (!registered) return;

        displayPanel.ScrollPositionChanged -= ScrollPositionChanged;
        GameController.onGameModeDestroy -= GameModeDestroy;

        registered = false;
    }

    private void ScrollPositionChanged(dfControl control, Vector2 position)
    {
        // Only a positive horizontal offset is snapped back to 0, and the vertical offset is kept,
        // so the briefing scrolls vertically only.
        if (position.x > 0)
        {
            displayPanel.ScrollPosition = new Vector2(0, position.y);
        }
    }

    private void GameModeDestroy()
    {
        if (customGameModeInfoPanel != null)
        {
            Destroy(customGameModeInfoPanel.gameObject);
        }
    }

    public virtual dfControl AddCustomControl(dfControl pnlPrototype)
    {
        GameObject go = Instantiate(pnlPrototype.gameObject) as GameObject;
        dfControl panel = go.GetComponent<dfControl>();

        // The previous custom panel is destroyed so at most one exists. If the copy has no
        // dfControl, nothing is added and null is returned.
        if (customGameModeInfoPanel != null)
        {
            Destroy(customGameModeInfoPanel.gameObject);
        }

        if (panel != null)
        {
            customGameModeInfoPanel = panel;
            displayPanel.AddControl(panel);
            panel.gameObject.SetActive(true);
            displayPanel.PerformLayout();
        }
        return panel;
    }

    public void SetupInfos(string gmName, string levelName, dfPanel[] pgs, FDelegate osd)
    {
        isLast = false;
        actualTitle = string.Empty;
        // Names "Ops" and "Canyon" give "Ops\nCanyon". Equal names give "Ops\n " with a blank
        // second line. If either name is empty, the title stays empty.
        if (!string.IsNullOrEmpty(gmName) && !string.IsNullOrEmpty(levelName))
        {
            if (string.Compare(gmName, levelName) != 0)
            {
                actualTitle = gmName + "\n" + levelName;
            }
            else
            {
                actualTitle = gmName + "\n ";
            }
        }

        // Pages from an earlier setup are removed and destroyed before the new ones are built.
        if (pages != null && pages.Length > 0)
        {
            for (int i = 0; i < pages.Length; i++)
            {
                this.dfControl.RemoveControl(pages[i]);
                Destroy(pages[i].gameObject);
            }
        }

        displayPanelSize = displayPanel.Size;
        // pgs must be non-null; its length sets the page count.
        pages = new dfPanel[pgs.Length];
        for (int i = 0; i < pgs.Length; i++)
        {
            pages[i] = displayPanel.AddPrefab(pgs[i].gameObject, false) as dfPanel;
            // Each page starts hidden at contentPosition and is one unit narrower than the panel,
            // e.g. 400 wide gives 399.
            pages[i].RelativePosition = contentPosition;
            pages[i].IsVisible = false;
            // Pages without a SetTitle receiver ignore the message.
            pages[i].gameObject.SendMessage("SetTitle", actualTitle, SendMessageOptions.DontRequireReceiver);
            pages[i].ZOrder = 0;
            pages[i].Size = new Vector2(displayPanelSize.x - 1, pages[i].Size.y);
        }

        // The delegate runs at most once, from Next on the last page.
        onStartDelegate = osd;
    }

    public void ShowInfos(string gmName, string levelName, dfPanel[] pgs, FDelegate osd)
    {
        SetupInfos(gmName, levelName, pgs, osd);
        ShowInfos();
    }

    public void ShowInfos()
    {
        if (pages == null || pages.Length == 0)
        {
            Debug.LogError("ShowInfos Called, but pages are not setup ... ERROR ");
            return;
        }
        // Every fresh showing starts from the first page with isLast cleared.
        actualPageId = 0;
        isLast = false;
        ShowPage(actualPageId);
        ShowPanel();
    }

    public override void ShowPanel()
    {
        base.ShowPanel();
    }

    public override void HidePanel()
    {
        base.HidePanel();
    }

    public void ShowPage(int id)
    {
        // The page shown before is hidden.
        if (actualPage != null)
        {
            actualPage.IsVisible = false;
        }

        // This shows pages[actualPageId], so callers set actualPageId first. Reaching the final
        // index sets isLast here too.
        if (actualPageId == pages.Length - 1)
        {
            isLast = true;
        }
        actualPage = pages[actualPageId];
        actualPage.IsVisible = true;
        // If the size was never measured, displayPanel's current size is used.
        if (displayPanelSize == Vector2.zero)
        {
            displayPanelSize = displayPanel.Size;
        }

        if (displayPanelSize != Vector2.zero)
        {
            actualPage.Size = new Vector2(displayPanelSize.x - 1, actualPage.Size.y);
        }


        UpdateButtons();
    }

    public void UpdateButtons()
    {
        // Prev is hidden only on page 0.
        if (actualPageId == 0)
        {
            prevButton.IsVisible = false;
        }
        else
        {
            prevButton.IsVisible = true;
        }

        // On the last page Next stays while the start delegate waits: it starts the mission.
        if ((pages.Length == 1 || isLast) && onStartDelegate == null)
        {
            nextButton.IsVisible = false;
        }
        else
        {
            if (!isLast)
            {
                nextButton.IsVisible = true;
            }
        }

        // The label is reset to "Next" on every update, including on the last page.
        nextButton.Text = "Next";
    }

    public void Next()
    {
        if (!isLast)
        {
            // With 3 pages, going from page 0 shows page 1 with isLast still false. Going from
            // page 1 shows page 2 and sets isLast.
            actualPageId++;
            if (actualPageId >= pages.Length - 1)
            {
                isLast = true;
            }
            ShowPage(actualPageId);
        }
        else
        {
            if (onStartDelegate != null)
            {
                // The delegate is cleared after running, so later Next presses on the last page do
                // nothing.
                onStartDelegate();
                onStartDelegate = null;
            }
        }
    }

    public void Previous()
    {
        if (actualPageId != 0)
        {
            actualPageId--;
            // Stepping back always leaves the last page, so isLast is cleared.
            isLast = false;
            ShowPage(actualPageId);
        }
    }
}

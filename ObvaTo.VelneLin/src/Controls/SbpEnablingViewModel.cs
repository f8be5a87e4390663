/*
 * Holds the state of two consent switches, one incoming and one outgoing, each with enabled,
 * visible and toggled flags. Every setter raises PropertyChanged only when the value actually
 * changes. Update copies the toggle states from data and works out which switches are shown.
 * CheckSbpOut is a guard that fails while the outgoing switch is shown but not turned on.
 */
using ObvaTo.VelneLin.Data;
using System;

namespace ObvaTo.VelneLin.Controls;

public class SbpEnablingViewModel : FsBaseViewModel
{
    private bool isSbpInEnabled;
    private bool isSbpOutEnabled;
    private bool isSbpInVisible;
    private bool isSbpOutVisible;
    private bool isSbpInToggled;
    private bool isSbpOutToggled;

    /// <summary>
    /// Both switches start enabled; show sets whether both start visible.
    /// </summary>
    public SbpEnablingViewModel(bool show = false)
    {
        IsSbpInEnabled = true;
        IsSbpOutEnabled = true;
        IsSbpInVisible = show;
        IsSbpOutVisible = show;
    }

    public bool IsSbpInEnabled
    {
        get => isSbpInEnabled;
        set
        {
            // The equality check skips redundant notifications to bound views.
            if (isSbpInEnabled == value)
                return;
            isSbpInEnabled = value;
            OnPropertyChanged(nameof (IsSbpInEnabled));
        }
    }

    public bool IsSbpOutEnabled
    {
        get => isSbpOutEnabled;
        set
        {
            if (isSbpOutEnabled == value)
                return;
            isSbpOutEnabled = value;
            OnPropertyChanged(nameof (IsSbpOutEnabled));
        }
    }

    public bool IsSbpInVisible
    {
        get => isSbpInVisible;
        set
        {
            if (isSbpInVisible == value)
                return;
            isSbpInVisible = value;
            OnPropertyChanged(nameof (IsSbpInVisible));
        }
    }

    public bool IsSbpOutVisible
    {
        get => isSbpOutVisible;
        set
        {
            if (isSbpOutVisible == value)
                return;
            isSbpOutVisible = value;
            OnPropertyChanged(nameof (IsSbpOutVisible));
        }
    }

    public bool IsSbpInToggled
    {
        get => isSbpInToggled;
        set
        {
            if (isSbpInToggled == value)
                return;
            isSbpInToggled = value;
            OnPropertyChanged(nameof (IsSbpInToggled));
        }
    }

    public bool IsSbpOutToggled
    {
        get => isSbpOutToggled;
        set
        {
            if (isSbpOutToggled == value)
                return;
            isSbpOutToggled = value;
            OnPropertyChanged(nameof (IsSbpOutToggled));
        }
    }

    public void CheckSbpOut()
    {
        // Throws a plain Exception whose Russian message asks for consent to outgoing transfers,
        // so callers must catch it to show the text.
        if (IsSbpOutVisible && !IsSbpOutToggled)
            throw new Exception("Необходимо предоставить согласие на исходящие переводы.");
    }

    public void Update(bool sbpIn, bool sbpOut)
    {
        IsSbpInToggled = sbpIn;
        IsSbpOutToggled = sbpOut;
        // The incoming switch is shown only when neither option is on, and the outgoing one while
        // it is off. Example: sbpIn true and sbpOut false hide incoming and show outgoing.
        IsSbpInVisible = !sbpOut && !sbpIn;
        IsSbpOutVisible = !sbpOut;
    }

    public void Update(PersonInfoData personInfo)
    {
        // personInfo is dereferenced with no null check.
        Update(personInfo.EnableSbpIn, personInfo.EnableSbpOut);
    }
}

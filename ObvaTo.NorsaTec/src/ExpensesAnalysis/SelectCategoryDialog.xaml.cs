/*
 * Shows a copy of the caller's categories and, when one is tapped, passes it to the owning
 * analysis view, clears the list selection and hides the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.VelneLin.Controls;

namespace ObvaTo.NorsaTec.ExpensesAnalysis {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SelectCategoryDialog : OverlayContentView {
    public ObservableCollection<ICategory> Categories { get; }

    public SelectCategoryDialog(ExpensesAnalysis owner, IList<ICategory> categories) : base(true, owner, false) {
      InitializeComponent();
      Categories = new ObservableCollection<ICategory>(categories);
      BindingContext = this;
    }

    private void SelectedItemChanged(Object sender, SelectedItemChangedEventArgs e) {
      if(e.SelectedItem != null) {
        if(Owner is ExpensesAnalysis exps){
          exps.SelectedItem = (ICategory)e.SelectedItem;
        }
        ((ListView)sender).SelectedItem = null;
        HideView();
      }
    }
  }
}

/*
 * Wraps an inner layout picker control: SetData passes the candidate groups, the finish target
 * polygon and the family symbol data straight to it, then relays the control's card-click and
 * library-navigation events through this view's own events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SpaceFill;
using SpaceFill.Fill;
using Chonk;
using Chonk.Geometry;

namespace SpaceFillUI;

/// <summary>
/// ViewModel item (public class with simple types so XAML binding compiles and is accessible)
/// </summary>
public class LayoutOptionViewModel
{
	public string Name { get; set; } = "";
	public double Score { get; set; }

	// Selection-related
	public int GroupIndex { get; set; }
	public int VariantIndex { get; set; }

	public required Candidate Candidate { get; set; }
	public required Polygon FinishTarget { get; set; }
	public required List<FamilySymbolData> FamilySymbols { get; set; }

	public bool IsAddMoreCard { get; set; }
}

/// <summary>
/// Interaction logic for LayoutPickerView.xaml
/// </summary>
public partial class LayoutPickerView : UserControl
{
	public LayoutPickerView()
	{
		InitializeComponent();
	}

	public void SetData(
		List<List<Candidate>> candidates,
		Polygon finishTarget,
		List<FamilySymbolData> familySymbolDrawings)
	{
		// Data is forwarded first; the remove-then-add pairs below keep one subscription per
		// handler however often SetData is called, so each inner event is relayed once.
		LayoutPickerControl.SetData(candidates, finishTarget, familySymbolDrawings);

		// Forward external event
		LayoutPickerControl.LayoutCardClicked -= OnLayoutCardClicked;
		LayoutPickerControl.LayoutCardClicked += OnLayoutCardClicked;
		LayoutPickerControl.NavigateToLibraryRequested -= OnNavigateToLibraryRequested;
		LayoutPickerControl.NavigateToLibraryRequested += OnNavigateToLibraryRequested;
	}

	/// <summary>
	/// Carries the clicked card's group and variant indices unchanged from the inner control; with
	/// no subscribers the null-conditional invoke does nothing.
	/// </summary>
	public event Action<int, int>? LayoutCardClicked; // groupIndex, variantIndex

	public event Action? NavigateToLibraryRequested;

	private void OnLayoutCardClicked(int groupIndex, int variantIndex)
	{
		LayoutCardClicked?.Invoke(groupIndex, variantIndex);
	}

	private void OnNavigateToLibraryRequested()
	{
		NavigateToLibraryRequested?.Invoke();
	}
}

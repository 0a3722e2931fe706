using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SpaceFill;
using SpaceFill.Search;

namespace SpaceFillUI;

/// <summary>
/// Interaction logic for ProjectManagerView.xaml
/// </summary>
public partial class ProjectManagerView : UserControl
{
	public ProjectManagerView()
	{
		InitializeComponent();
	}

	public void SetProjects(List<string> projectPaths)
	{
		ProjectManagerControl.SetProjects(projectPaths);
	}

	public void HideClustersPanel()
	{
		ProjectManagerControl.HideClustersPanel();
	}

	public void HideProjectsPanel()
	{
		ProjectManagerControl.HideProjectsPanel();
	}

	public void SetProjectsTitle(string title)
	{
		ProjectManagerControl.SetProjectsTitle(title);
	}

	public void UpdateClusters(
		List<RevitRoomSimplified> rooms,
		List<RoomCluster> roomClusters,
		List<FamilySymbolData> familySymbols)
	{
		ProjectManagerControl.UpdateClusters(rooms, roomClusters, familySymbols);
	}

	public void SubscribeToEvents(Action<string> onProjectRemoved, Action<List<string>> onNewProjectsAdded)
	{
		ProjectManagerControl.ProjectRemoved += onProjectRemoved;
		ProjectManagerControl.NewProjectsAdded += onNewProjectsAdded;
	}
}

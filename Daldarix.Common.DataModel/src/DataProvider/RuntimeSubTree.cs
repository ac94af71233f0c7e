/*
 * Exposes one project data model as a data provider whose Inventory and Worlds are read straight
 * through from the current project. Replacing the project raises change notifications for all
 * three properties, so bound listeners refresh the derived values too.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataProvider
{
  public class RuntimeSubtree: IDataProvider, INotifyPropertyChanged
  {
    public RuntimeSubtree()
    {
    }

    public RuntimeSubtree(IProjectDataModel project)
    {
      Project = project;
    }

    
    private IProjectDataModel project;
    public IProjectDataModel Project
    {
      get { return project; }
      set 
      {
        project = value;

        // Inventory and Worlds have no setters of their own; they change only through Project, so
        // their notifications are raised here.
        PropertyChanged.RaisePropertyChanged(this, "Project");
        PropertyChanged.RaisePropertyChanged(this, "Inventory");
        PropertyChanged.RaisePropertyChanged(this, "Worlds");
      }
    }
    
    public IInventoryDataModel Inventory
    {
      get
      {
        if (project == null)
          return null;

        return project.Inventory;
      }
    }
    

    public IEnumerable<IWorldDataModel> Worlds
    {
      get
      {
        // Returns an empty list rather than null, so callers can enumerate without a project.
        if (project == null)
          return new List<IWorldDataModel>();

        return project.Worlds;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}

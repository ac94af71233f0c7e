/*
 * Keeps the current camera in step with the current background plate. The constructor subscribes
 * to the currents' change event. On each change that brings a different plate, the handler records
 * that plate and makes its camera current if it has one.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Contexts;
using System;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
	public class BackgroundPlateCameraCurrentsSynchronizer : IBackgroundPlateCameraCurrentsSynchronizer
	{
		private readonly IProjectCurrents projectCurrents;

		/// <summary>
		/// The last background plate this handler saw, compared by reference. It starts as null.
		/// </summary>
		private IBaseDataModel witnessedCurrentBackplate = null;

		public BackgroundPlateCameraCurrentsSynchronizer(IProjectCurrents projectCurrents)
		{
			this.projectCurrents = projectCurrents;
			projectCurrents.CurrentsChanged += new EventHandler<CurrentsChangedEventArgs>(projectCurrents_CurrentsChanged);
		}

		void projectCurrents_CurrentsChanged(object sender, EventArgs e)
		{
			// Returns when the plate is unchanged, so changes to other currents do not make the
			// plate's camera current again.
			if (projectCurrents.CurrentBackgroundPlate == witnessedCurrentBackplate)
				return;

			// Stored before the null checks, so a null plate, or one without a camera, still
			// counts as seen.
			witnessedCurrentBackplate = projectCurrents.CurrentBackgroundPlate;

			IBackgroundPlateDataModel backgroundPlate = projectCurrents.CurrentBackgroundPlate;

			if (backgroundPlate == null)
				return;

			if (backgroundPlate.Camera == null)
				return;

			ICameraDataModel camera = backgroundPlate.Camera;

			if (camera != null)
			{
				projectCurrents.MakeCurrent(camera);
			}
		}
	}
}

using NorveRel.MultiMap;
using Qualara.GUI;
using Garvanor.IoC;

namespace Garvanor.Controls.MultiMap
{
	public class MultiMapMatrixFormLauncher : SingletonFormController<MatrixViewForm>
	{
		public MultiMapMatrixFormLauncher() : base(CreateForm, MainForm.MainFormInstance, null)
		{
		}

		/// <summary>
		/// The base controller calls this to build the form, and the form attaches itself to the
		/// shared multimap controller before it is first returned.
		/// </summary>
		/// <summary>
		/// Shows the matrix of the given multi-map controller, one form for each controller.
		/// </summary>
		public MatrixViewForm Show(IMultiMapControllerBase controller)
		{
			if (!(controller is IMultiMapController hostController))
			{
				return Show();
			}
			return Show(hostController, () =>
			{
				var matrixForm = new MatrixViewForm();
				matrixForm.AttachToMultiMap(hostController);
				return matrixForm;
			}, null);
		}

		private static MatrixViewForm CreateForm()
		{
			var matrixForm = new MatrixViewForm();
			matrixForm.AttachToMultiMap(Hades.Get<IMultiMapController>());
			return matrixForm;
		}
	}
}

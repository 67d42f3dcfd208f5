/*
 * Flags an event for deletion: Delete wraps the id in a SpocMission message and sets its "delete"
 * extended property to "true".
 */
namespace Business
{
	using System.Web;
	using System.Web.UI;
	using System.Web.Configuration;
	using Models.Areas.BackOffice.EditorFor;
	using kernel;
	using Entities;
	using kernel.Enums;
	using spoc;
	using System.Web.Mvc;
	using Services;
	using mltctrl;

	public static class BusinessMission
	{
		public static void Delete(int eventId)
		{
			Message message = new SpocMission(eventId);
			message.SetExtProp("delete", "true");
		}
	}
}

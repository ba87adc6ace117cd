/*
 * JSON response bodies for build requests. All of them share a Status that serializes as its enum
 * name, plus an optional Message. Each subclass fixes the status in its constructor: busy; failed,
 * with a problems object; or failure, carrying help text and sample requests.
 */
using Zenranix.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Zenranix.TorreTix.HttpServer
{
	abstract class BuildResponseModel
	{
		protected BuildResponseModel(BuildStatus status)
		{
			Status = status;
		}

		protected BuildResponseModel(BuildStatus status, string message)
		{
			Status = status;
			Message = message;
		}

		/// <summary>
		/// StringEnumConverter writes Status as text such as "Busy" rather than as its number.
		/// </summary>
		[UsedImplicitly]
		[JsonConverter(typeof(StringEnumConverter))]
		public BuildStatus Status { get; set; }

		[UsedImplicitly]
		public string Message { get; set; }
	}

	class BusyResponseModel : BuildResponseModel
	{
		public BusyResponseModel() : base(BuildStatus.Busy)
		{
		}
	}

	class FailedBuildResponseModel : BuildResponseModel
	{
		[UsedImplicitly]
		public JObject Problems { get; set; }

		public FailedBuildResponseModel(string message, JObject problems) : base(BuildStatus.Failure, message)
		{
			Problems = problems;
		}
	}

	class HelpBuildResponseModel : BuildResponseModel
	{
		/// <summary>
		/// Help replies carry the Failure status rather than a status of their own.
		/// </summary>
		public HelpBuildResponseModel(string message) : base(BuildStatus.Failure, message)
		{
		}

		/// <summary>
		/// A new array is built on every read, giving three samples: two deployments, one of them
		/// with the loose version check, and one package build with an archive path.
		/// </summary>
		[UsedImplicitly]
		public BuildRequestModel[] SampleRequestModels => new[]
		{
			new BuildRequestModel
			{
				ProjectFilePath = @"C:\Users\user_name\Documents\Zenranix\Project\MyApp.mpr",
				Target = BuildTarget.Deploy.ToString(),
			},
			new BuildRequestModel
			{
				ProjectFilePath = @"C:\Users\user_name\Documents\Zenranix\OldProject\OldApp.mpr",
				Target = BuildTarget.Deploy.ToString(),
				UseLooseVersionCheck = true,
			},
			new BuildRequestModel
			{
				MdaFilePath = @"C:\Users\user_name\Documents\Zenranix\Project\MyDeploymentArchive.mda",
				ProjectFilePath = @"C:\Users\user_name\Documents\Zenranix\Project\MyApp.mpr",
				Target = BuildTarget.Package.ToString(),
			}
		};
	}
}

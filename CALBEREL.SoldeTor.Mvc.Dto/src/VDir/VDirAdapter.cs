using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.VDir {

    [DataContract()]
	/// <summary>
	/// This class is the container for the visual directory DataItemDirectory
	/// </summary>
	public class VDirAdapter {

		[DataMember()]
		public string Id {
			get { return this.id; }
			// A null id is stored as empty and surrounding spaces are dropped, so Id is never null
			// once constructed.
			private set { this.id = (value ?? string.Empty).Trim(); }
		}
		private string id;

		[DataMember()]
		public string Name {
			get { return this.name; }
			private set { this.name = (value ?? string.Empty).Trim(); }
		}
		private string name;

		public VDirAdapter(string id, string name) {
			this.Id = id;
			this.Name = name;
		}
	}
}

namespace CALBEREL.SoldeTor.Contacts
{
	/// <summary>
	/// The JSON payload of a resolved contact picture for the web view: {"Id": ..., "Picture": ...},
	/// the same shape as the server's PictureChanged event data.
	/// </summary>
	internal class ContactPicturePayload<TId, TPicture>
	{
		public ContactPicturePayload(TId id, TPicture picture)
		{
			Id = id;
			Picture = picture;
		}

		public TId Id { get; }

		public TPicture Picture { get; }
	}
}

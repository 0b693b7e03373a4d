using System.Collections.Generic;

/// <summary>
/// Key/value payload of a message, serialized directly as the JSON object.
/// </summary>
public class BeldeTecData : Dictionary<string, object>
{
	public BeldeTecData()
	{
	}

	// Summary:
	//     Initializes the object from the specified collection.
	//
	// Parameters:
	//   data:
	//     A dictionary of key/values to initialize collection from.
	public BeldeTecData(IDictionary<string, object> data)
		: base(data)
	{
	}
}

/*
 * Property attribute that stores only the defaultOkForBuilds flag given to its constructor.
 */
using UnityEngine;

public class RequiredBoolAttribute : PropertyAttribute
{
	public bool defaultOkForBuilds;

	public RequiredBoolAttribute( bool defaultOkForBuilds )
	{
		this.defaultOkForBuilds = defaultOkForBuilds;
	}
}

/*
 * Empty MonoBehaviour component with only a parameterless constructor and no behavior.
 */
using UnityEngine;
using LORBERIA;


public class AssetBundleUnpacker : MonoBehaviour
{
	public AssetBundleUnpacker()
	{
	}
}

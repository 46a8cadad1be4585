/*
 * Data holder for one dynamic object: an id, a type code and a position, with three type codes
 * declared as constants.
 */
using System;
using UnityEngine;

public class DynObject
{
	private int id;
	private int type;
	public const int FLAG=1003;
	public const int AMMO_PACK=1002;
	public const int MEDIC_PACK=1001;
	public Vector3 Position = new Vector3();

	public int Id {
		get {
			return id;
		}
		set {
			id = value;
		}
	}

	public int Type {
		get {
			return type;
		}
		set {
			type = value;
		}
	}
}

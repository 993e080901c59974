/*
 * Enumerates the avatar models, with None as the first, zero value.
 */
using UnityEngine;

public enum AvatarModel{ 
	None,
	Bert,
	Bertha,
	Elsa,
	Eric,
	Maxime,
	Sonia,
	Rhino,
	Kevin,
	Salamandre
};

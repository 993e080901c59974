/*
 * Message icon kinds; None is -1 and the others count from zero.
 */
using UnityEngine;

public enum IconType{
	None = -1,
	Success = 0,
	Error = 1,
	Warning = 2,
	Question = 3
};

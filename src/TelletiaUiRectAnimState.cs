/*
 * States of a UI rect animation: closed, closing, opening and opened.
 */
using UnityEngine;

public enum TelletiaUiRectAnimState {
	Closed,
	Closing,
	Opening,
	Opened
}

/*
 * Lists the two navigation modes, first-person and third-person.
 */
using UnityEngine;

public enum NavigationMode {
    FirstPerson,
    ThirdPerson
}

/*
 * Wrestler roles, whose zero value is the member named unused.
 */
using System;

[Serializable]
public enum WrestlerRole {
    unused,
	Powerhouse,
	Brawler, 
	Submission,
	Dirty,
	Showman,
	Acrobatic
}

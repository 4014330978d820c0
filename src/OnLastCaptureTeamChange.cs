/*
 * Callback that receives the previous and the new Team, in that order.
 */
using Assets;
using Assets._Client;

public delegate void OnLastCaptureTeamChange(Team before, Team after);

/*
 * Scene entry point: on Start it builds the main title's parameters with callbacks and starts the
 * game. Quitting, finishing and errors all end through BomGame.EndGame, and the pause callback
 * ignores its flag.
 */
using UnityEngine;
using LORBERIA;
using Bom;
public class GameMain : ObjectBase {

	// Use this for initialization
	void Start () {
		BomGameParam param = new BomGameParam();
		param.gameTitle = BomType.GAME_TITLE.MAIN;
		param.gameCallback.callbackError = BomGameCallback_Error;
		param.gameCallback.callbackFinished = BomGameCallback_Finished;
		param.gameCallback.callbackPaused = BomGameCallback_Paused;
		BomGame.StartGame(param);
	}

	void	OnApplicationQuit()
	{
		EndGame();
	}

	private void	EndGame()
	{
		BomGame.EndGame();
	}

	private void	BomGameCallback_Finished()
	{
		EndGame();
	}

	private void	BomGameCallback_Paused(bool isPause)
	{
	}

	private void	BomGameCallback_Error(string errorCode)
	{
		// The error code is not used; every error ends the game.
		EndGame();
	}
}

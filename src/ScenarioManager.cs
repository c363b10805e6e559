/*
 * Builds a soccer scene in a JigLibX physics world and runs it through plays. The constructor
 * loads the models, creates the collision bodies and fills a 68-slot objects table; the public
 * methods then aim arrows, push players, detect goals and outs, save, restore and replay
 * positions, and draw. Every method reaches objects by fixed index (0 field, 1 ball, 2-7 players,
 * 8-13 arrows, higher slots texts and props), so those indices are the shared contract. The ball's
 * collision callback records touches and arms a countdown, which UpdateForce turns into a downward
 * impulse. UpdateBall raises goal, goal-kick and throw-in flags; the After* methods read them,
 * reposition everyone and then clear them through ResetGoal.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;

namespace Goal
{
	/// <summary>
	/// Owns every physical and drawable object of the match and all per-play bookkeeping, such as
	/// touches, set-piece mode and replay frames, in one instance.
	/// </summary>
	class ScenarioManager
	{
		/// <summary>
		/// Fixed-slot table. Slot 0 is the field body, 1 the ball, 2-4 the first team, 5-7 the
		/// second team, 8-13 the arrows of players 2-7 in the same order, and 14-67 texts, pin,
		/// cup, field visuals and fences. Arrow i always belongs to player slot 2 + i.
		/// </summary>
		private ObjectStruct[] objects;

		/// <summary>
		/// Bounds that ArrowStrength clamps an arrow's strength to. Push multiplies by that
		/// strength, so the impulse ranges from 0.75 to 2 times the base.
		/// </summary>
		private float MAX_STRENGTH = 2.0f;
		private float MIN_STRENGTH = 0.75f;
		/// <summary>
		/// Set as the mass of every player body. BallCollisionDetection compares a collidee's mass
		/// with this exact value to tell players from other bodies, so changing one without the
		/// other breaks touch detection.
		/// </summary>
		private float PLAYER_MASS = 2.0f;
		/// <summary>
		/// Starting values of the ballCollision countdown. UpdateForce applies an impulse only on
		/// the step where the counter equals one of these exactly, then counts down, and a new
		/// touch can re-arm only at zero.
		/// </summary>
		private float BALL_COLLISION = 100000.0f;
		private float BALL_COLLISION_2 = 200000.0f;
		/// <summary>
		/// Magnitudes of the downward impulse UpdateForce applies to the ball: 20 after a normal
		/// touch, 35 after the first touch of a throw-in or corner.
		/// </summary>
		private float BALL_THROW = 20.0f;
		private float BALL_THROW_2 = 35.0f;

		/// <summary>
		/// Body holding four tall walls just outside the field edges. It is enabled on grass and
		/// disabled on ice by SetSlipping, and ball contacts with it play the post sound.
		/// </summary>
		private Body palosBody;

		/// <summary>
		/// Snapshot written by SaveState and read by RestoreState. The 7 states cover slots 1-7
		/// (ball and players); the 6 arrow states cover slots 8-13, including strength.
		/// </summary>
		private ObjectState[] state;
		private ArrowState[] arrowState;
		// Replay
		private ObjectState[,] replay;
		/// <summary>
		/// Number of frames stored so far in replay, capped at 600 by SaveReplay.
		/// </summary>
		private int replayIdx;
		/// <summary>
		/// Fractional playhead for Replay. It starts negative so the first frame is held for a
		/// while, and it advances a third of a frame per call.
		/// </summary>
		private float startReplayIdx;

		Game game;
		ModelStruct[] models;

		/// <summary>
		/// One flag per goal. Index 1 is set when the ball crosses Z &gt; 21.5 inside the mouth,
		/// index 0 when it crosses Z &lt; -21.5.
		/// </summary>
		private bool[] goalCheck;
		/// <summary>
		/// -1 when no goal kick is pending. Otherwise it holds the index 0-5 of the last player who
		/// touched the ball, with goalKickPos recording where the ball left.
		/// </summary>
		private int goalKick;
		private Vector3 goalKickPos;
		/// <summary>
		/// Same scheme as goalKick, for the ball crossing the side lines at |X| &gt; 14.4.
		/// </summary>
		private int throwIn;
		private Vector3 throwInPos;

		private bool debugView;
		private Texture[] playerTextures;

		/// <summary>
		/// Index 0-5 of the arrow that ArrowMove, ArrowStrength, the pin and CurrentArrowPosition
		/// act on. NextArrow and PreviousArrow keep it within 0-2 or 3-5 depending on the team.
		/// </summary>
		private int selectedArrow;
		/// <summary>
		/// One visibility flag per team's arrows. Draw and DrawShadow also hide the pin when both
		/// flags are true.
		/// </summary>
		private bool[] drawArrows;
		private float ballCollision;
		/// <summary>
		/// Set-piece mode: 0 open play, 1 throw-in, 2 goal kick, 3 corner. ArrowSet pins
		/// longToucher's body to the ball while it is 1, 2 or 3, and the ball callback resets 1 or
		/// 3 to 0 on the first touch.
		/// </summary>
		private int longTouch;
		private int longTouchState;
		/// <summary>
		/// Player index 0-5 taking the current set piece, or -1 after AfterGoal and AfterNothing.
		/// </summary>
		private int longToucher;
		// Para mantener variables sobre lo tocado
		private bool[] ballCollisionPlayer;
		/// <summary>
		/// Index 0-5 of the last player body the ball touched. UpdateBall copies it into goalKick
		/// or throwIn when the ball goes out.
		/// </summary>
		private int ballCollisionPlayerLast;

		private SoundManager soundManager;
		private State gameState;
		private Scoreboard score;
		/// <summary>
		/// Primitive id of the field surface within slot 0's skin, kept so SetSlipping can swap
		/// that one primitive's material without touching the goal boxes.
		/// </summary>
		private int floorId;
		private bool slipping;
		/// <summary>
		/// Frame counter for the pin's spin, wrapped to 0 when it reaches 200 in UpdateWorld.
		/// </summary>
		private int pinRotation;

		// Debug
		VertexPositionColor[] wf;
		/// <summary>
		/// Line-strip vertices queued by DrawShape and flushed and cleared by DrawDebug each draw.
		/// </summary>
		List<VertexPositionColor> vertexData;
		BasicEffect basicEffect;

		// Constructor ----------------------------------------------------------

		public ScenarioManager(Game game, SoundManager soundManager, State gameState, Scoreboard score)
		{
			// The order matters: models, then the physics bodies, then the arrows (ArrowSet reads
			// the player bodies), then PlayerStand (reads the ball and all six players), and
			// finally RandomTeams, which needs the textures loaded and both teams' initial styles
			// set.
			this.game = game;
			this.soundManager = soundManager;
			this.gameState = gameState;
			this.score = score;

			// Models
			models = new ModelStruct[(int)ModelType.LAST];
			// Each model follows the same two steps: load it, then cache its absolute bone
			// transforms once, so the draw calls reuse the cached matrices every frame.
			game.LoadModel("field", out models[(int)ModelType.FIELD].model);
			models[(int)ModelType.FIELD].boneTransforms = new Matrix[models[(int)ModelType.FIELD].model.Bones.Count];
			models[(int)ModelType.FIELD].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.FIELD].boneTransforms);

			game.LoadModel("ice_field", out models[(int)ModelType.ICE_FIELD].model);
			models[(int)ModelType.ICE_FIELD].boneTransforms = new Matrix[models[(int)ModelType.ICE_FIELD].model.Bones.Count];
			models[(int)ModelType.ICE_FIELD].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.ICE_FIELD].boneTransforms);

			game.LoadModel("grass_field", out models[(int)ModelType.GRASS_FIELD].model);
			models[(int)ModelType.GRASS_FIELD].boneTransforms = new Matrix[models[(int)ModelType.GRASS_FIELD].model.Bones.Count];
			models[(int)ModelType.GRASS_FIELD].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.GRASS_FIELD].boneTransforms);

			game.LoadModel("fences", out models[(int)ModelType.FENCES].model);
			models[(int)ModelType.FENCES].boneTransforms = new Matrix[models[(int)ModelType.FENCES].model.Bones.Count];
			models[(int)ModelType.FENCES].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.FENCES].boneTransforms);

			game.LoadModel("ball", out models[(int)ModelType.BALL].model);
			models[(int)ModelType.BALL].boneTransforms = new Matrix[models[(int)ModelType.BALL].model.Bones.Count];
			models[(int)ModelType.BALL].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.BALL].boneTransforms);

			game.LoadModel("soccer_player", out models[(int)ModelType.PLAYER].model);
			models[(int)ModelType.PLAYER].boneTransforms = new Matrix[models[(int)ModelType.PLAYER].model.Bones.Count];
			models[(int)ModelType.PLAYER].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.PLAYER].boneTransforms);

			// Flechas
			game.LoadModel("arrow", out models[(int)ModelType.ARROW].model);
			models[(int)ModelType.ARROW].boneTransforms = new Matrix[models[(int)ModelType.ARROW].model.Bones.Count];
			models[(int)ModelType.ARROW].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.ARROW].boneTransforms);

			game.LoadModel("arrow2", out models[(int)ModelType.ARROW2].model);
			models[(int)ModelType.ARROW2].boneTransforms = new Matrix[models[(int)ModelType.ARROW2].model.Bones.Count];
			models[(int)ModelType.ARROW2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.ARROW2].boneTransforms);

			game.LoadModel("pin", out models[(int)ModelType.PIN].model);
			models[(int)ModelType.PIN].boneTransforms = new Matrix[models[(int)ModelType.PIN].model.Bones.Count];
			models[(int)ModelType.PIN].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.PIN].boneTransforms);

			game.LoadModel("cup", out models[(int)ModelType.CUP].model);
			models[(int)ModelType.CUP].boneTransforms = new Matrix[models[(int)ModelType.CUP].model.Bones.Count];
			models[(int)ModelType.CUP].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.CUP].boneTransforms);

			// Textos
			game.LoadModel("text_pressstart", out models[(int)ModelType.TEXT_PRESSSTART].model);
			models[(int)ModelType.TEXT_PRESSSTART].boneTransforms = new Matrix[models[(int)ModelType.TEXT_PRESSSTART].model.Bones.Count];
			models[(int)ModelType.TEXT_PRESSSTART].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_PRESSSTART].boneTransforms);

			game.LoadModel("text_pressstart2", out models[(int)ModelType.TEXT_PRESSSTART2].model);
			models[(int)ModelType.TEXT_PRESSSTART2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_PRESSSTART2].model.Bones.Count];
			models[(int)ModelType.TEXT_PRESSSTART2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_PRESSSTART2].boneTransforms);

			game.LoadModel("text_createdby", out models[(int)ModelType.TEXT_CREATEDBY].model);
			models[(int)ModelType.TEXT_CREATEDBY].boneTransforms = new Matrix[models[(int)ModelType.TEXT_CREATEDBY].model.Bones.Count];
			models[(int)ModelType.TEXT_CREATEDBY].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_CREATEDBY].boneTransforms);

			game.LoadModel("text_vscpu", out models[(int)ModelType.TEXT_VSCPU].model);
			models[(int)ModelType.TEXT_VSCPU].boneTransforms = new Matrix[models[(int)ModelType.TEXT_VSCPU].model.Bones.Count];
			models[(int)ModelType.TEXT_VSCPU].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_VSCPU].boneTransforms);

			game.LoadModel("text_2players", out models[(int)ModelType.TEXT_2PLAYERS].model);
			models[(int)ModelType.TEXT_2PLAYERS].boneTransforms = new Matrix[models[(int)ModelType.TEXT_2PLAYERS].model.Bones.Count];
			models[(int)ModelType.TEXT_2PLAYERS].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_2PLAYERS].boneTransforms);

			game.LoadModel("text_selectteam", out models[(int)ModelType.TEXT_SELECTTEAM1].model);
			models[(int)ModelType.TEXT_SELECTTEAM1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_SELECTTEAM1].model.Bones.Count];
			models[(int)ModelType.TEXT_SELECTTEAM1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_SELECTTEAM1].boneTransforms);

			game.LoadModel("text_selectteam2", out models[(int)ModelType.TEXT_SELECTTEAM2].model);
			models[(int)ModelType.TEXT_SELECTTEAM2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_SELECTTEAM2].model.Bones.Count];
			models[(int)ModelType.TEXT_SELECTTEAM2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_SELECTTEAM2].boneTransforms);

			game.LoadModel("text_player1", out models[(int)ModelType.TEXT_PLAYER1SELECT].model);
			models[(int)ModelType.TEXT_PLAYER1SELECT].boneTransforms = new Matrix[models[(int)ModelType.TEXT_PLAYER1SELECT].model.Bones.Count];
			models[(int)ModelType.TEXT_PLAYER1SELECT].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_PLAYER1SELECT].boneTransforms);

			game.LoadModel("text_player2", out models[(int)ModelType.TEXT_PLAYER2SELECT].model);
			models[(int)ModelType.TEXT_PLAYER2SELECT].boneTransforms = new Matrix[models[(int)ModelType.TEXT_PLAYER2SELECT].model.Bones.Count];
			models[(int)ModelType.TEXT_PLAYER2SELECT].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_PLAYER2SELECT].boneTransforms);

			game.LoadModel("text_cpueasy", out models[(int)ModelType.TEXT_CPUEASY].model);
			models[(int)ModelType.TEXT_CPUEASY].boneTransforms = new Matrix[models[(int)ModelType.TEXT_CPUEASY].model.Bones.Count];
			models[(int)ModelType.TEXT_CPUEASY].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_CPUEASY].boneTransforms);

			game.LoadModel("text_cpuhard", out models[(int)ModelType.TEXT_CPUHARD].model);
			models[(int)ModelType.TEXT_CPUHARD].boneTransforms = new Matrix[models[(int)ModelType.TEXT_CPUHARD].model.Bones.Count];
			models[(int)ModelType.TEXT_CPUHARD].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_CPUHARD].boneTransforms);

			// The same asset is loaded a second time into a separate slot. DrawText decides
			// visibility by model type, so the selection-screen label and the in-match scoreboard
			// label appear in different game states.
			game.LoadModel("text_player1", out models[(int)ModelType.TEXT_PLAYER1].model);
			models[(int)ModelType.TEXT_PLAYER1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_PLAYER1].model.Bones.Count];
			models[(int)ModelType.TEXT_PLAYER1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_PLAYER1].boneTransforms);

			game.LoadModel("text_player2", out models[(int)ModelType.TEXT_PLAYER2].model);
			models[(int)ModelType.TEXT_PLAYER2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_PLAYER2].model.Bones.Count];
			models[(int)ModelType.TEXT_PLAYER2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_PLAYER2].boneTransforms);

			game.LoadModel("text_cpu", out models[(int)ModelType.TEXT_CPU].model);
			models[(int)ModelType.TEXT_CPU].boneTransforms = new Matrix[models[(int)ModelType.TEXT_CPU].model.Bones.Count];
			models[(int)ModelType.TEXT_CPU].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_CPU].boneTransforms);

			game.LoadModel("text_continue", out models[(int)ModelType.TEXT_CONTINUE].model);
			models[(int)ModelType.TEXT_CONTINUE].boneTransforms = new Matrix[models[(int)ModelType.TEXT_CONTINUE].model.Bones.Count];
			models[(int)ModelType.TEXT_CONTINUE].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_CONTINUE].boneTransforms);

			game.LoadModel("text_exit", out models[(int)ModelType.TEXT_EXIT].model);
			models[(int)ModelType.TEXT_EXIT].boneTransforms = new Matrix[models[(int)ModelType.TEXT_EXIT].model.Bones.Count];
			models[(int)ModelType.TEXT_EXIT].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_EXIT].boneTransforms);

			game.LoadModel("text_exit", out models[(int)ModelType.TEXT_EXIT_2].model);
			models[(int)ModelType.TEXT_EXIT_2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_EXIT_2].model.Bones.Count];
			models[(int)ModelType.TEXT_EXIT_2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_EXIT_2].boneTransforms);

			game.LoadModel("text_buygame", out models[(int)ModelType.TEXT_BUYGAME].model);
			models[(int)ModelType.TEXT_BUYGAME].boneTransforms = new Matrix[models[(int)ModelType.TEXT_BUYGAME].model.Bones.Count];
			models[(int)ModelType.TEXT_BUYGAME].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_BUYGAME].boneTransforms);

			game.LoadModel("text_trialmode", out models[(int)ModelType.TEXT_TRIALMODE].model);
			models[(int)ModelType.TEXT_TRIALMODE].boneTransforms = new Matrix[models[(int)ModelType.TEXT_TRIALMODE].model.Bones.Count];
			models[(int)ModelType.TEXT_TRIALMODE].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_TRIALMODE].boneTransforms);

			game.LoadModel("text_sure", out models[(int)ModelType.TEXT_SURE].model);
			models[(int)ModelType.TEXT_SURE].boneTransforms = new Matrix[models[(int)ModelType.TEXT_SURE].model.Bones.Count];
			models[(int)ModelType.TEXT_SURE].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_SURE].boneTransforms);

			game.LoadModel("text_yes", out models[(int)ModelType.TEXT_YES].model);
			models[(int)ModelType.TEXT_YES].boneTransforms = new Matrix[models[(int)ModelType.TEXT_YES].model.Bones.Count];
			models[(int)ModelType.TEXT_YES].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_YES].boneTransforms);

			game.LoadModel("text_no", out models[(int)ModelType.TEXT_NO].model);
			models[(int)ModelType.TEXT_NO].boneTransforms = new Matrix[models[(int)ModelType.TEXT_NO].model.Bones.Count];
			models[(int)ModelType.TEXT_NO].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_NO].boneTransforms);

			// The digit models are loaded twice, once per team (the _1 and _2 types), so DrawText
			// can match each copy against a different team's score.
			game.LoadModel("text_0", out models[(int)ModelType.TEXT_0_1].model);
			models[(int)ModelType.TEXT_0_1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_0_1].model.Bones.Count];
			models[(int)ModelType.TEXT_0_1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_0_1].boneTransforms);

			game.LoadModel("text_1", out models[(int)ModelType.TEXT_1_1].model);
			models[(int)ModelType.TEXT_1_1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_1_1].model.Bones.Count];
			models[(int)ModelType.TEXT_1_1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_1_1].boneTransforms);

			game.LoadModel("text_2", out models[(int)ModelType.TEXT_2_1].model);
			models[(int)ModelType.TEXT_2_1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_2_1].model.Bones.Count];
			models[(int)ModelType.TEXT_2_1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_2_1].boneTransforms);

			game.LoadModel("text_3", out models[(int)ModelType.TEXT_3_1].model);
			models[(int)ModelType.TEXT_3_1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_3_1].model.Bones.Count];
			models[(int)ModelType.TEXT_3_1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_3_1].boneTransforms);

			game.LoadModel("text_0", out models[(int)ModelType.TEXT_0_2].model);
			models[(int)ModelType.TEXT_0_2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_0_2].model.Bones.Count];
			models[(int)ModelType.TEXT_0_2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_0_2].boneTransforms);

			game.LoadModel("text_1", out models[(int)ModelType.TEXT_1_2].model);
			models[(int)ModelType.TEXT_1_2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_1_2].model.Bones.Count];
			models[(int)ModelType.TEXT_1_2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_1_2].boneTransforms);

			game.LoadModel("text_2", out models[(int)ModelType.TEXT_2_2].model);
			models[(int)ModelType.TEXT_2_2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_2_2].model.Bones.Count];
			models[(int)ModelType.TEXT_2_2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_2_2].boneTransforms);

			game.LoadModel("text_3", out models[(int)ModelType.TEXT_3_2].model);
			models[(int)ModelType.TEXT_3_2].boneTransforms = new Matrix[models[(int)ModelType.TEXT_3_2].model.Bones.Count];
			models[(int)ModelType.TEXT_3_2].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_3_2].boneTransforms);

			game.LoadModel("text_out", out models[(int)ModelType.TEXT_OUT].model);
			models[(int)ModelType.TEXT_OUT].boneTransforms = new Matrix[models[(int)ModelType.TEXT_OUT].model.Bones.Count];
			models[(int)ModelType.TEXT_OUT].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_OUT].boneTransforms);

			game.LoadModel("text_goal", out models[(int)ModelType.TEXT_GOAL].model);
			models[(int)ModelType.TEXT_GOAL].boneTransforms = new Matrix[models[(int)ModelType.TEXT_GOAL].model.Bones.Count];
			models[(int)ModelType.TEXT_GOAL].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_GOAL].boneTransforms);

			game.LoadModel("text_grass", out models[(int)ModelType.TEXT_GRASS].model);
			models[(int)ModelType.TEXT_GRASS].boneTransforms = new Matrix[models[(int)ModelType.TEXT_GRASS].model.Bones.Count];
			models[(int)ModelType.TEXT_GRASS].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_GRASS].boneTransforms);

			game.LoadModel("text_ice", out models[(int)ModelType.TEXT_ICE].model);
			models[(int)ModelType.TEXT_ICE].boneTransforms = new Matrix[models[(int)ModelType.TEXT_ICE].model.Bones.Count];
			models[(int)ModelType.TEXT_ICE].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_ICE].boneTransforms);

			game.LoadModel("text_3on3", out models[(int)ModelType.TEXT_3ON3].model);
			models[(int)ModelType.TEXT_3ON3].boneTransforms = new Matrix[models[(int)ModelType.TEXT_3ON3].model.Bones.Count];
			models[(int)ModelType.TEXT_3ON3].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_3ON3].boneTransforms);

			game.LoadModel("text_3on1", out models[(int)ModelType.TEXT_3ON1].model);
			models[(int)ModelType.TEXT_3ON1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_3ON1].model.Bones.Count];
			models[(int)ModelType.TEXT_3ON1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_3ON1].boneTransforms);

			game.LoadModel("text_1on1", out models[(int)ModelType.TEXT_1ON1].model);
			models[(int)ModelType.TEXT_1ON1].boneTransforms = new Matrix[models[(int)ModelType.TEXT_1ON1].model.Bones.Count];
			models[(int)ModelType.TEXT_1ON1].model.CopyAbsoluteBoneTransformsTo(models[(int)ModelType.TEXT_1ON1].boneTransforms);

			// Arrays
			objects = new ObjectStruct[68];
			state = new ObjectState[7];
			replay = new ObjectState[600, 7];
			replayIdx = 0;
			arrowState = new ArrowState[6];

			// 0
			// Campo
			objects[0].body = new Body();
			objects[0].body.CollisionSkin = new CollisionSkin(objects[0].body);
			// A JigLibX Box takes its minimum corner plus side lengths, so the field spans X
			// -17.5..17.5 and Z -25..25, with its top face at Y 0.5. MaterialProperties here are
			// elasticity, static roughness and dynamic roughness.
			Box fieldBox = new Box(new Vector3(-17.5f, -0.5f, -25.0f), Matrix.Identity, new Vector3(35.0f, 1.0f, 50.0f));
			floorId = objects[0].body.CollisionSkin.AddPrimitive(fieldBox, new MaterialProperties(0.7f, 1.0f, 1.0f));

			// Porterías
			// 1
			Box goal1LeftBox = new Box(new Vector3(-4.2f, -0.5f, -23.55f), Matrix.Identity, new Vector3(0.4f, 5.0f, 2.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal1LeftBox, new MaterialProperties(0.1f, 1.0f, 1.0f));
			Box goal1RightBox = new Box(new Vector3(3.8f, -0.5f, -23.55f), Matrix.Identity, new Vector3(0.4f, 5.0f, 2.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal1RightBox, new MaterialProperties(0.1f, 1.0f, 1.0f));
			Box goal1UpBox = new Box(new Vector3(-4.2f, 4.3f, -23.55f), Matrix.Identity, new Vector3(8.4f, 0.4f, 2.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal1UpBox, new MaterialProperties(0.1f, 1.0f, 1.0f));
			Box goal1BackBox = new Box(new Vector3(-4.2f, -0.5f, -23.85f), Matrix.Identity, new Vector3(8.4f, 5.0f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal1BackBox, new MaterialProperties(0.1f, 1.0f, 1.0f));

			// 2
			Box goal2LeftBox = new Box(new Vector3(-4.2f, -0.5f, 21.15f), Matrix.Identity, new Vector3(0.4f, 5.0f, 2.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal2LeftBox, new MaterialProperties(0.1f, 1.0f, 1.0f));
			Box goal2RightBox = new Box(new Vector3(3.8f, -0.5f, 21.15f), Matrix.Identity, new Vector3(0.4f, 5.0f, 2.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal2RightBox, new MaterialProperties(0.1f, 1.0f, 1.0f));
			Box goal2UpBox = new Box(new Vector3(-4.2f, 4.3f, 21.15f), Matrix.Identity, new Vector3(8.4f, 0.4f, 2.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal2UpBox, new MaterialProperties(0.1f, 1.0f, 1.0f));
			Box goal2BackBox = new Box(new Vector3(-4.2f, -0.5f, 23.45f), Matrix.Identity, new Vector3(8.4f, 5.0f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal2BackBox, new MaterialProperties(0.1f, 1.0f, 1.0f));

			// 3
			Box goal2Post11Box = new Box(new Vector3(-4.2f, -0.5f, -21.15f), Matrix.Identity, new Vector3(0.4f, 5.0f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal2Post11Box, new MaterialProperties(0.7f, 1.0f, 1.0f));
			Box goal2Post12Box = new Box(new Vector3(3.8f, -0.5f, -21.15f), Matrix.Identity, new Vector3(0.4f, 5.0f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal2Post12Box, new MaterialProperties(0.7f, 1.0f, 1.0f));
			Box goal2Post1UpBox = new Box(new Vector3(-4.2f, 4.3f, -21.15f), Matrix.Identity, new Vector3(8.4f, 0.4f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal2Post1UpBox, new MaterialProperties(0.7f, 1.0f, 1.0f));

			Box goal3LeftBox = new Box(new Vector3(-4.2f, -0.5f, 20.75f), Matrix.Identity, new Vector3(0.4f, 5.0f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal3LeftBox, new MaterialProperties(0.7f, 1.0f, 1.0f));
			Box goal3RightBox = new Box(new Vector3(3.8f, -0.5f, 20.75f), Matrix.Identity, new Vector3(0.4f, 5.0f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal3RightBox, new MaterialProperties(0.7f, 1.0f, 1.0f));
			Box goal3UpBox = new Box(new Vector3(-4.2f, 4.3f, 20.75f), Matrix.Identity, new Vector3(8.4f, 0.4f, 0.4f));
			objects[0].body.CollisionSkin.AddPrimitive(goal3UpBox, new MaterialProperties(0.7f, 1.0f, 1.0f));

			// All field and goal primitives share the immovable slot-0 body, so no contact can
			// shift them.
			objects[0].body.MoveTo(new Vector3(0.0f, 0.0f, 0.0f), Matrix.Identity);
			objects[0].body.EnableBody();
			objects[0].body.Immovable = true;
			objects[0].modelType = ModelType.FIELD;

			// Palos
			palosBody = new Body();
			palosBody.CollisionSkin = new CollisionSkin(palosBody);
			// The four walls are 70 high and 1 thick, flush against the field's edges: Z -26..-25,
			// Z 25..26, X -18.5..-17.5 and X 17.5..18.5. They keep the ball from leaving the field
			// box.
			Box postBox1 = new Box(new Vector3(-17.5f, -2f, -26.0f), Matrix.Identity, new Vector3(35f, 70f, 1.0f));
			palosBody.CollisionSkin.AddPrimitive(postBox1, new MaterialProperties(0.7f, 1.0f, 1.0f));
			Box postBox2 = new Box(new Vector3(-17.5f, -2f, 25.0f), Matrix.Identity, new Vector3(35f, 70f, 1.0f));
			palosBody.CollisionSkin.AddPrimitive(postBox2, new MaterialProperties(0.7f, 1.0f, 1.0f));
			Box postBox3 = new Box(new Vector3(-18.5f, -2f, -25.0f), Matrix.Identity, new Vector3(1.0f, 70f, 50.0f));
			palosBody.CollisionSkin.AddPrimitive(postBox3, new MaterialProperties(0.7f, 1.0f, 1.0f));
			Box postBox4 = new Box(new Vector3(17.5f, -2f, -25.0f), Matrix.Identity, new Vector3(1.0f, 70f, 50.0f));
			palosBody.CollisionSkin.AddPrimitive(postBox4, new MaterialProperties(0.7f, 1.0f, 1.0f));
			palosBody.MoveTo(new Vector3(0.0f, 0.0f, 0.0f), Matrix.Identity);
			palosBody.EnableBody();
			palosBody.Immovable = true;

			// 1
			// Balón
			objects[1].body = new Body();
			objects[1].body.CollisionSkin = new CollisionSkin(objects[1].body);
			// A radius-1 sphere centred at Y 1.5 sits exactly on the field top at Y 0.5. Its high
			// elasticity of 0.99 and lower roughness make it bounce and roll more than the
			// players.
			Sphere ballSphere = new Sphere(Vector3.Zero, 1.0f);
			objects[1].body.CollisionSkin.AddPrimitive(ballSphere, new MaterialProperties(0.99f, 0.9f, 0.9f));
			objects[1].body.MoveTo(new Vector3(0.0f, 1.5f, 0.0f), Matrix.Identity);
			objects[1].body.EnableBody();
			objects[1].modelType = ModelType.BALL;
			// The callback runs for each contact the ball's skin detects, and it is where touches,
			// sounds and the impulse countdown are recorded.
			objects[1].body.CollisionSkin.callbackFn += new CollisionCallbackFn(BallCollisionDetection);

			// Texturas de los jugadores
			playerTextures = new Texture[33];
			for (int i = 1; i <= 32; i++)
			{
				try
				{
					// The number is zero-padded to two digits: i = 7 loads "Players/player07" and
					// i = 12 loads "Players/player12".
					playerTextures[i] = game.Content.Load<Texture2D>("Players/player" + (i < 10 ? "0" : "") + i);
				}
				catch
				{
				}
			}

			// Kick-off layout: rows 0-2 for the first team at positive Z, rows 3-5 for the second
			// team mirrored at negative Z. It is the same table as SetupSet's START case.
			float[,] playerPositions = new float[6, 2] {
				{ -7.0f, 12.0f }, { 7.0f, 12.0f }, { 0.0f, 6.0f },
				{ -7.0f, -12.0f }, { 7.0f, -12.0f }, { 0.0f, -6.0f } };

			// First team, slots 2-4. Each body is a 1.9 cube centred at Y 1.5, so its bottom sits
			// at 0.55, just above the field top at 0.5.
			for (int i = 0; i <3; i++)
			{
				// 2-7
				// Jugadores
				objects[2 + i].body = new Body();
				objects[2 + i].body.CollisionSkin = new CollisionSkin(objects[2 + i].body);
				objects[2 + i].body.CollisionSkin.AddPrimitive(new Box(new Vector3(-0.95f, -0.95f, -0.95f), Matrix.Identity, new Vector3(1.9f, 1.9f, 1.9f)), new MaterialProperties(0.7f, 0.9f, 0.9f));
				objects[2 + i].body.MoveTo(new Vector3(playerPositions[i, 0], 1.5f, playerPositions[i, 1]), Matrix.Identity);
				objects[2 + i].body.EnableBody();
				objects[2 + i].modelType = ModelType.PLAYER;
				objects[2 + i].style = 29;
				// The mass is set after the primitive is added. The collision callback matches
				// this exact value to recognise players.
				objects[2 + i].body.Mass = PLAYER_MASS;
			}
			// Second team, slots 5-7. The loop starts at 3, so 2 + i lands on 5-7 and reads
			// playerPositions rows 3-5.
			for (int i = 3; i < 6; i++)
			{
				// 2-7
				// Jugadores
				objects[2 + i].body = new Body();
				objects[2 + i].body.CollisionSkin = new CollisionSkin(objects[2 + i].body);
				objects[2 + i].body.CollisionSkin.AddPrimitive(new Box(new Vector3(-0.95f, -0.95f, -0.95f), Matrix.Identity, new Vector3(1.9f, 1.9f, 1.9f)), new MaterialProperties(0.7f, 0.9f, 0.9f));
				objects[2 + i].body.MoveTo(new Vector3(playerPositions[i, 0], 1.5f, playerPositions[i, 1]), Matrix.Identity);
				objects[2 + i].body.EnableBody();
				objects[2 + i].modelType = ModelType.PLAYER;
				objects[2 + i].style = 5;
				objects[2 + i].body.Mass = PLAYER_MASS;
			}
			// Arrows for the first team use yaw Pi. Push's direction vector (sin ay cos ax, sin
			// ax, cos ay cos ax) with ax = 0 and ay = Pi gives (0, 0, -1), toward negative Z.
			for (int i = 0; i < 3; i++)
			{
				// 8-13
				// Flechas
				objects[8 + i].body = null;
				objects[8 + i].position = new Vector3(playerPositions[i, 0], 1.5f, playerPositions[i, 1]);
				objects[8 + i].orientation = Matrix.Identity;
				objects[8 + i].modelType = ModelType.ARROW;
				// Besides aiming the arrow, ArrowSet turns the player body to the same yaw and
				// moves the arrow onto the player's position. longTouch is still 0 here, so no
				// player is repositioned.
				ArrowSet(i, 0.0f, MathHelper.Pi, 1.0f);
			}
			// Second-team arrows use yaw 0, giving the push direction (0, 0, 1) toward positive Z.
			for (int i = 3; i < 6; i++)
			{
				// 8-13
				// Flechas
				objects[8 + i].body = null;
				objects[8 + i].position = new Vector3(playerPositions[i, 0], 1.5f, playerPositions[i, 1]);
				objects[8 + i].orientation = Matrix.Identity;
				objects[8 + i].modelType = ModelType.ARROW2;
				ArrowSet(i, 0.0f, 0.0f, 1.0f);
			}
			// Both teams' arrows start hidden until DrawArrows turns them on.
			drawArrows = new bool[2];

			// 14
			// Texto pulsa inicio
			objects[14].body = null;
			objects[14].position = new Vector3(-8.5f, 8.0f, 0.0f);
			objects[14].orientation = Matrix.Identity;
			objects[14].modelType = ModelType.TEXT_PRESSSTART;

			// 15
			// Texto pulsa inicio 2
			objects[15].body = null;
			objects[15].position = new Vector3(8.5f, 8.0f, 0.0f);
			objects[15].orientation = Matrix.CreateRotationY(MathHelper.Pi);
			objects[15].modelType = ModelType.TEXT_PRESSSTART;

			// 16
			// Texto create by
			objects[16].body = null;
			objects[16].position = new Vector3(-17.5f, 3.0f, 15.0f);
			objects[16].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[16].modelType = ModelType.TEXT_CREATEDBY;

			// 17
			// Texto create by 2
			objects[17].body = null;
			objects[17].position = new Vector3(17.5f, 3.0f, -15.0f);
			objects[17].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[17].modelType = ModelType.TEXT_CREATEDBY;

			// 18
			// Texto elige modalidad
			objects[18].body = null;
			objects[18].position = new Vector3(-17f, 8f, 16f);
			objects[18].orientation = Matrix.CreateRotationY(MathHelper.Pi / 6f);
			objects[18].modelType = ModelType.TEXT_VSCPU;

			// 19
			// Texto elige modalidad2
			objects[19].body = null;
			objects[19].position = new Vector3(2f, 8f, -2f);
			objects[19].orientation = Matrix.CreateRotationY(-MathHelper.Pi / 12f);
			objects[19].modelType = ModelType.TEXT_2PLAYERS;

			// 20
			// Texto elige equipo
			objects[20].body = null;
			objects[20].position = new Vector3(-2f, 6f, 17f);
			objects[20].orientation = Matrix.CreateRotationY(MathHelper.PiOver2 - 0.5f);
			objects[20].modelType = ModelType.TEXT_SELECTTEAM1;

			// 21
			// Texto jugador 1
			objects[21].body = null;
			objects[21].position = new Vector3(0f, 2f, 20f);
			objects[21].orientation = Matrix.CreateRotationY(MathHelper.PiOver2 - 0.1f);
			objects[21].modelType = ModelType.TEXT_PLAYER1SELECT;

			// 22
			// Texto jugador 1 2
			objects[22].body = null;
			objects[22].position = new Vector3(5f, 4f, 25f);
			objects[22].orientation = Matrix.CreateRotationY(MathHelper.Pi);
			objects[22].modelType = ModelType.TEXT_PLAYER1;

			// 23
			// Texto jugador 2
			objects[23].body = null;
			objects[23].position = new Vector3(-5f, 4f, -25f);
			objects[23].orientation = Matrix.CreateRotationY(0f);
			objects[23].modelType = ModelType.TEXT_PLAYER2;

			// 24
			// Texto cpu
			objects[24].body = null;
			objects[24].position = new Vector3(-2f, 4f, -25f);
			objects[24].orientation = Matrix.CreateRotationY(0f);
			objects[24].modelType = ModelType.TEXT_CPU;

			// Scoreboard
			float scoreboardX = -26;
			float scoreboardY = 10;

			// 25
			// Texto jugador 1 scoreboard
			objects[25].body = null;
			objects[25].position = new Vector3(scoreboardX, scoreboardY, 15);
			objects[25].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[25].modelType = ModelType.TEXT_PLAYER1;

			// 26
			// Texto jugador 2 scoreboard
			objects[26].body = null;
			objects[26].position = new Vector3(scoreboardX, scoreboardY, -4);
			objects[26].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[26].modelType = ModelType.TEXT_PLAYER2;

			// 27
			// Texto cpu scoreboard
			objects[27].body = null;
			objects[27].position = new Vector3(scoreboardX, scoreboardY, -4);
			objects[27].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[27].modelType = ModelType.TEXT_CPU;

			// 28
			// Texto score 0-1 scoreboard
			objects[28].body = null;
			objects[28].position = new Vector3(scoreboardX, scoreboardY, 3);
			objects[28].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[28].modelType = ModelType.TEXT_0_1;

			// 29
			// Texto score 1-1 scoreboard
			objects[29].body = null;
			objects[29].position = new Vector3(scoreboardX, scoreboardY, 3);
			objects[29].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[29].modelType = ModelType.TEXT_1_1;

			// 30
			// Texto score 2-1 scoreboard
			objects[30].body = null;
			objects[30].position = new Vector3(scoreboardX, scoreboardY, 3);
			objects[30].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[30].modelType = ModelType.TEXT_2_1;

			// 31
			// Texto score 3-1 scoreboard
			objects[31].body = null;
			objects[31].position = new Vector3(scoreboardX, scoreboardY, 3);
			objects[31].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[31].modelType = ModelType.TEXT_3_1;

			// 32
			// Texto score 0-2 scoreboard
			objects[32].body = null;
			objects[32].position = new Vector3(scoreboardX, scoreboardY, -1);
			objects[32].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[32].modelType = ModelType.TEXT_0_2;

			// 33
			// Texto score 1-2 scoreboard
			objects[33].body = null;
			objects[33].position = new Vector3(scoreboardX, scoreboardY, -1);
			objects[33].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[33].modelType = ModelType.TEXT_1_2;

			// 34
			// Texto score 2-2 scoreboard
			objects[34].body = null;
			objects[34].position = new Vector3(scoreboardX, scoreboardY, -1);
			objects[34].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[34].modelType = ModelType.TEXT_2_2;

			// 35
			// Texto score 3-2 scoreboard
			objects[35].body = null;
			objects[35].position = new Vector3(scoreboardX, scoreboardY, -1);
			objects[35].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[35].modelType = ModelType.TEXT_3_2;

			// Scoreboard
			scoreboardX = 26;


			// 36
			// Texto jugador 1 scoreboard
			objects[36].body = null;
			objects[36].position = new Vector3(scoreboardX, scoreboardY, -15);
			objects[36].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[36].modelType = ModelType.TEXT_PLAYER1;

			// 37
			// Texto jugador 2 scoreboard
			objects[37].body = null;
			objects[37].position = new Vector3(scoreboardX, scoreboardY, 4);
			objects[37].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[37].modelType = ModelType.TEXT_PLAYER2;

			// 38
			// Texto cpu scoreboard
			objects[38].body = null;
			objects[38].position = new Vector3(scoreboardX, scoreboardY, 4);
			objects[38].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[38].modelType = ModelType.TEXT_CPU;

			// 39
			// Texto score 0-1 scoreboard
			objects[39].body = null;
			objects[39].position = new Vector3(scoreboardX, scoreboardY, -3);
			objects[39].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[39].modelType = ModelType.TEXT_0_1;

			// 40
			// Texto score 1-1 scoreboard
			objects[40].body = null;
			objects[40].position = new Vector3(scoreboardX, scoreboardY, -3);
			objects[40].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[40].modelType = ModelType.TEXT_1_1;

			// 41
			// Texto score 2-1 scoreboard
			objects[41].body = null;
			objects[41].position = new Vector3(scoreboardX, scoreboardY, -3);
			objects[41].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[41].modelType = ModelType.TEXT_2_1;

			// 42
			// Texto score 3-1 scoreboard
			objects[42].body = null;
			objects[42].position = new Vector3(scoreboardX, scoreboardY, -3);
			objects[42].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[42].modelType = ModelType.TEXT_3_1;

			// 43
			// Texto score 0-2 scoreboard
			objects[43].body = null;
			objects[43].position = new Vector3(scoreboardX, scoreboardY, 1);
			objects[43].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[43].modelType = ModelType.TEXT_0_2;

			// 44
			// Texto score 1-2 scoreboard
			objects[44].body = null;
			objects[44].position = new Vector3(scoreboardX, scoreboardY, 1);
			objects[44].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[44].modelType = ModelType.TEXT_1_2;

			// 45
			// Texto score 2-2 scoreboard
			objects[45].body = null;
			objects[45].position = new Vector3(scoreboardX, scoreboardY, 1);
			objects[45].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[45].modelType = ModelType.TEXT_2_2;

			// 46
			// Texto score 3-2 scoreboard
			objects[46].body = null;
			objects[46].position = new Vector3(scoreboardX, scoreboardY, 1);
			objects[46].orientation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			objects[46].modelType = ModelType.TEXT_3_2;

			// 47
			// Texto elige equipo 2
			objects[47].body = null;
			objects[47].position = new Vector3(-4f, 8f, 0f);
			objects[47].orientation = Matrix.CreateRotationY(MathHelper.PiOver2 - 1.0f);
			objects[47].modelType = ModelType.TEXT_SELECTTEAM2;

			// 48
			// Texto elige jugador2
			objects[48].body = null;
			objects[48].position = new Vector3(-2f, 2f, -9f);
			objects[48].orientation = Matrix.CreateRotationY(MathHelper.PiOver2 - 0.8f);
			objects[48].modelType = ModelType.TEXT_PLAYER2SELECT;

			// 49
			// Texto pulsa inicio 3
			objects[49].body = null;
			objects[49].position = new Vector3(-2.0f, 8.0f, -3);
			objects[49].orientation = Matrix.CreateRotationY(MathHelper.PiOver2 - 1.0f);
			objects[49].modelType = ModelType.TEXT_PRESSSTART2;

			// 50
			// Texto EXIT 2
			objects[50].body = null;
			objects[50].position = new Vector3(15f, 8f, 6f);
			objects[50].orientation = Matrix.CreateRotationY(-MathHelper.Pi/ 12);
			objects[50].modelType = ModelType.TEXT_EXIT;

			// 51
			// Texto yes
			objects[51].body = null;
			objects[51].position = new Vector3(-8f, 6f, 12f);
			objects[51].orientation = Matrix.CreateRotationY(MathHelper.Pi / 6f);
			objects[51].modelType = ModelType.TEXT_YES;

			// 52
			// Texto no
			objects[52].body = null;
			objects[52].position = new Vector3(6f, 6f, 12f);
			objects[52].orientation = Matrix.CreateRotationY(-MathHelper.Pi / 12f);
			objects[52].modelType = ModelType.TEXT_NO;

			// 53
			// Texto are you sure
			objects[53].body = null;
			objects[53].position = new Vector3(-8f, 10f, 5f);
			objects[53].orientation = Matrix.CreateRotationY(-MathHelper.Pi / 10f);
			objects[53].modelType = ModelType.TEXT_SURE;

			// 54
			// Texto continue
			objects[54].body = null;
			objects[54].position = new Vector3(-10f, 6f, 12f);
			objects[54].orientation = Matrix.CreateRotationY(MathHelper.Pi / 12);
			objects[54].modelType = ModelType.TEXT_CONTINUE;

			// 55
			// Texto exit
			objects[55].body = null;
			objects[55].position = new Vector3(8f, 6f, 4f);
			objects[55].orientation = Matrix.CreateRotationY(-MathHelper.Pi / 12f);
			objects[55].modelType = ModelType.TEXT_EXIT_2;

			// 56
			// Pin0
			objects[56].body = null;
			objects[56].position = new Vector3(0, 0f, 0);
			objects[56].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[56].modelType = ModelType.PIN;

			// 57
			// Copa
			objects[57].body = new Body();
			objects[57].body.CollisionSkin = new CollisionSkin(objects[57].body);
			objects[57].body.CollisionSkin.AddPrimitive(new Box(new Vector3(-1f, 0.0f, -1f), Matrix.Identity, new Vector3(2f, 3f, 2f)), new MaterialProperties(0.7f, 0.9f, 0.9f));
			objects[57].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), Matrix.Identity);
			objects[57].body.Immovable = true;
			objects[57].modelType = ModelType.CUP;

			// 58
			// Texto fuera
			objects[58].body = null;
			objects[58].position = new Vector3(0.0f, 6.0f, 0.0f);
			objects[58].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[58].modelType = ModelType.TEXT_OUT;

			// 59
			// Texto gol
			objects[59].body = null;
			objects[59].position = new Vector3(0.0f, 6.0f, 0.0f);
			objects[59].orientation = Matrix.CreateRotationY(MathHelper.PiOver2);
			objects[59].modelType = ModelType.TEXT_GOAL;

			// 60
			// Campo de Hierba
			objects[60].body = null;
			objects[60].position = new Vector3(0.0f, 0.0f, 0.0f);
			objects[60].orientation = Matrix.Identity;
			objects[60].modelType = ModelType.GRASS_FIELD;

			// 61
			// Campo de Hielo
			objects[61].body = null;
			objects[61].position = new Vector3(0.0f, 0.0f, 0.0f);
			objects[61].orientation = Matrix.Identity;
			objects[61].modelType = ModelType.ICE_FIELD;

			// 62
			// Barrera de Hielo
			objects[62].body = new Body();
			objects[62].modelType = ModelType.FENCES;
			objects[62].body.CollisionSkin = new CollisionSkin(objects[62].body);
			Box fence1 = new Box(new Vector3(-17.5f, 0.0f, -21.9f), Matrix.Identity, new Vector3(13.5f, 50.0f, 1.0f));
			objects[62].body.CollisionSkin.AddPrimitive(fence1, new MaterialProperties(0.9f, 1.0f, 1.0f));
			Box fence2 = new Box(new Vector3(4f, 0.0f, -21.9f), Matrix.Identity, new Vector3(13.5f, 50.0f, 1.0f));
			objects[62].body.CollisionSkin.AddPrimitive(fence2, new MaterialProperties(0.9f, 1.0f, 1.0f));
			Box fence3 = new Box(new Vector3(-17.5f, 0.0f, 20.9f), Matrix.Identity, new Vector3(13.5f, 50.0f, 1.0f));
			objects[62].body.CollisionSkin.AddPrimitive(fence3, new MaterialProperties(0.9f, 1.0f, 1.0f));
			Box fence4 = new Box(new Vector3(4f, 0.0f, 20.9f), Matrix.Identity, new Vector3(13.5f, 50.0f, 1.0f));
			objects[62].body.CollisionSkin.AddPrimitive(fence4, new MaterialProperties(0.9f, 1.0f, 1.0f));
			Box fence5 = new Box(new Vector3(-14.9f, 0f, -25.0f), Matrix.Identity, new Vector3(1.0f, 50.0f, 50.0f));
			objects[62].body.CollisionSkin.AddPrimitive(fence5, new MaterialProperties(0.9f, 1.0f, 1.0f));
			Box fence6 = new Box(new Vector3(13.9f, 0f, -25.0f), Matrix.Identity, new Vector3(1.0f, 50.0f, 50.0f));
			objects[62].body.CollisionSkin.AddPrimitive(fence6, new MaterialProperties(0.9f, 1.0f, 1.0f));
			objects[62].body.Immovable = true;
			objects[62].body.MoveTo(new Vector3(0.0f, 0.0f, 0.0f), Matrix.Identity);

			// 63
			// Texto grass
			objects[63].body = null;
			objects[63].position = new Vector3(-10.0f, 8.0f, 4.0f);
			objects[63].orientation = Matrix.CreateRotationY(MathHelper.Pi / 8.0f);
			objects[63].modelType = ModelType.TEXT_GRASS;

			// 64
			// Texto ice
			objects[64].body = null;
			objects[64].position = new Vector3(4.0f, 8.0f, 1.0f);
			objects[64].orientation = Matrix.CreateRotationY(-MathHelper.Pi / 8.0f);
			objects[64].modelType = ModelType.TEXT_ICE;

			// 65
			// Texto 3on3
			objects[65].body = null;
			objects[65].position = new Vector3(-14.0f, 8.0f, 4.0f);
			objects[65].orientation = Matrix.CreateRotationY(MathHelper.Pi / 8.0f);
			objects[65].modelType = ModelType.TEXT_3ON3;

			// 66
			// Texto 3on1
			objects[66].body = null;
			objects[66].position = new Vector3(-4.0f, 8.0f, 0.0f);
			objects[66].orientation = Matrix.CreateRotationY(0.0f);
			objects[66].modelType = ModelType.TEXT_3ON1;

			// 67
			// Texto 1on1
			objects[67].body = null;
			objects[67].position = new Vector3(7.0f, 8.0f, 1.0f);
			objects[67].orientation = Matrix.CreateRotationY(-MathHelper.Pi / 8.0f);
			objects[67].modelType = ModelType.TEXT_1ON1;

			// Recolocar jugadores
			PlayerStand();

			// Debug
			DebugInit();
			// These are allocated after PlayerStand, whose ArrowSet calls only read longTouch and
			// never touch these arrays.
			ballCollisionPlayer = new bool[6];
			goalCheck = new bool[2];
			throwIn = -1;
			goalKick = -1;
			// Advances each team's style by a random number of steps. It runs last because
			// NextTeam needs the loaded textures and both starting styles.
			RandomTeams();
		}

		/// <summary>
		/// Asks JigLibX for the skin's mass properties with the mass spread as a solid, writes the
		/// resulting inertia (about the centre of mass) and mass into the body, and returns the
		/// centre of mass in skin space.
		/// </summary>
		Vector3 SetMass(float mass, Body body, CollisionSkin skin)
		{
			PrimitiveProperties primitiveProperties = new PrimitiveProperties(PrimitiveProperties.MassDistributionEnum.Solid, PrimitiveProperties.MassTypeEnum.Mass, mass);

			float skinMass;
			Vector3 com;
			Matrix it, itCom;

			skin.GetMassProperties(primitiveProperties, out skinMass, out com, out it, out itCom);

			body.BodyInertia = itCom;
			body.Mass = skinMass;

			return com;
		}

		public void DebugSwitch()
		{
			debugView = !debugView;
		}

		/// <summary>
		/// On the step where ballCollision equals BALL_COLLISION, a downward impulse of 20 hits the
		/// ball; BALL_COLLISION_2 gives 35. The counter then drops by one per call, so the impulse
		/// fires once per touch. Every call also removes 1/50 of the ball's angular velocity,
		/// leaving 0.98^n of the spin after n calls.
		/// </summary>
		public void UpdateForce(float timeStep)
		{
			if (ballCollision == BALL_COLLISION)
			{
				objects[1].body.ApplyWorldImpulse(-BALL_THROW * Vector3.UnitY);
			}
			else if (ballCollision == BALL_COLLISION_2)
			{
				objects[1].body.ApplyWorldImpulse(-BALL_THROW_2 * Vector3.UnitY);
			}
			if (ballCollision > 0)
			{
				ballCollision--;
			}

			// Friction
			objects[1].body.AngularVelocity -= objects[1].body.AngularVelocity / 50f;
		}

		/// <summary>
		/// Rebuilds each object's world matrix from one of three sources, chosen in this order:
		/// arrows are scaled by their strength, objects without a body use their stored position
		/// and orientation, and the rest follow their physics body.
		/// </summary>
		public void UpdateWorld(float timeStep)
		{
			// Mover los objetos con física
			for (int i = 0; i < objects.Length; i++)
			{
				if (objects[i].modelType == ModelType.ARROW || objects[i].modelType == ModelType.ARROW2)
				{
					// Arrows are checked before the body test because they also have no body but
					// need the strength scale. At strength 2 the arrow model is drawn twice its
					// size.
					objects[i].world = Matrix.CreateScale(objects[i].strength) * objects[i].orientation * Matrix.CreateTranslation(objects[i].position);
				}
				else if (objects[i].body == null)
				{
					objects[i].world = objects[i].orientation * Matrix.CreateTranslation(objects[i].position);
				}
				else
				{
					objects[i].world = objects[i].body.Orientation * Matrix.CreateTranslation(objects[i].body.Position);
				}
			}
			// Keeps the OUT and GOAL labels floating 5 units above the ball wherever it goes.
			objects[58].position = objects[1].body.Position + Vector3.UnitY * 5.0f;
			objects[59].position = objects[1].body.Position + Vector3.UnitY * 5.0f;
			// Pin
			objects[56].position = objects[8 + selectedArrow].position;
			// Each call adds 0.005*Pi of yaw: after 100 calls the pin is at Pi/2, and at 200 the
			// counter wraps to 0, so the angle stays within 0..Pi.
			objects[56].orientation = Matrix.CreateRotationY(0.01f * MathHelper.Pi / 2.0f * pinRotation++);
			if (pinRotation == 200) pinRotation = 0;
		}

		/// <summary>
		/// Runs only while no goal, throw-in or goal-kick flag is set, so only the first
		/// out-of-play event is recorded until ResetGoal or RestoreState clears them.
		/// </summary>
		public void UpdateBall(float timeStep)
		{
			if (!Goal() && !ThrowIn() && !GoalKick())
			{
				// Past the positive-Z goal line, the ball counts as a goal when it is inside the
				// mouth (|X| < 4 and below Y 4); any other crossing there is treated as a goal
				// kick or corner.
				if (objects[1].body.Position.Z > 21.5f)
				{
					if (Math.Abs(objects[1].body.Position.X) < 4.0f && objects[1].body.Position.Y < 4f)
					{
						goalCheck[1] = true;
						if (soundManager.Enabled)
							soundManager.SoundGoal();
					}
					else
					{
						// Stores the index of the last toucher, not a team. AfterGoalKick later
						// splits it at 3 to work out the team and therefore the restart.
						goalKick = ballCollisionPlayerLast;
						goalKickPos = objects[1].body.Position;
						if (soundManager.Enabled)
							soundManager.SoundOut();
					}
				}
				else if (objects[1].body.Position.Z < -21.5f)
				{
					if (Math.Abs(objects[1].body.Position.X) < 4.0f && objects[1].body.Position.Y < 4f)
					{
						goalCheck[0] = true;
						if (soundManager.Enabled)
							soundManager.SoundGoal();
					}
					else
					{
						goalKick = ballCollisionPlayerLast;
						goalKickPos = objects[1].body.Position;
						if (soundManager.Enabled)
							soundManager.SoundOut();
					}
				}
				else if (Math.Abs(objects[1].body.Position.X) > 14.4f)
				{
					// Side-line exit: the last toucher's index and the exit point are kept for
					// AfterThrowIn, which gives the throw to the other team.
					throwIn = ballCollisionPlayerLast;
					throwInPos = objects[1].body.Position;
					if (soundManager.Enabled)
						soundManager.SoundOut();
				}
			}
		}

		/// <summary>
		/// True if either goal flag is set.
		/// </summary>
		public bool Goal()
		{
			return goalCheck[0] || goalCheck[1];
		}

		public bool Goal(int side)
		{
			return goalCheck[side];
		}

		/// <summary>
		/// True whenever goalKick holds a player index, including the 0 set by ForceGoalKick.
		/// </summary>
		public bool GoalKick()
		{
			return goalKick >= 0;
		}

		public bool ThrowIn()
		{
			return throwIn >= 0;
		}

		/// <summary>
		/// Copies the ball, the players and the arrows (position, orientation and strength) into
		/// the snapshot arrays, plus longTouch, so a play can be undone exactly with RestoreState.
		/// </summary>
		public void SaveState()
		{
			longTouchState = longTouch;

			// Objetos
			for (int i = 0; i < state.Length; i++)
			{
				state[i].position = objects[i + 1].body.Position;
				state[i].orientation = objects[i + 1].body.Orientation;
			}
			// Flechas
			for (int i = 0; i < arrowState.Length; i++)
			{
				arrowState[i].position = objects[i + 8].position;
				arrowState[i].orientation = objects[i + 8].orientation;
				arrowState[i].strength = objects[i + 8].strength;
			}
		}

		public void ResetReplay()
		{
			replayIdx = 0;
		}

		/// <summary>
		/// Starting at -10, the playhead needs 30 Replay calls (at 1/3 per call) to reach frame 0.
		/// Replay clamps the index to 0 meanwhile, so the first frame is held during that time.
		/// </summary>
		public void StartReplay()
		{
			startReplayIdx = -10.0f;
		}

		public int ReplayIdx()
		{
			return (int)startReplayIdx;
		}

		/// <summary>
		/// Records slots 1-7 for this frame. Once 600 frames are stored, further calls are ignored
		/// until ResetReplay rewinds replayIdx.
		/// </summary>
		public void SaveReplay()
		{
			if (replayIdx < 600)
			{
				for (int i = 0; i < 7; i++)
				{
					replay[replayIdx, i].position = objects[i + 1].body.Position;
					replay[replayIdx, i].orientation = objects[i + 1].body.Orientation;
				}
				replayIdx++;
			}
		}

		/// <summary>
		/// Returns true once the playhead reaches replayIdx; this happens at once if nothing was
		/// recorded. Otherwise it moves slots 1-7 to the stored frame and returns false. Example:
		/// with 30 frames, frame 0 is held for 30 calls, then each frame lasts 3 calls.
		/// </summary>
		public bool Replay()
		{
			int idx = (int)startReplayIdx;
			if (idx < 0)
				idx = 0;
			if (idx < replayIdx)
			{
				for (int i = 0; i < 7; i++)
				{
					objects[i + 1].body.MoveTo(replay[idx, i].position, replay[idx, i].orientation);
				}
				// Adds a third of a frame per call, so playback runs at one third of the recording
				// rate.
				startReplayIdx = startReplayIdx + 20.0f / 60.0f;
				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Restores the positions and arrows saved by SaveState, and the longTouch value. It then
		/// zeroes the impulse countdown and clears the out-of-play flags so the restored play is
		/// not re-penalised.
		/// </summary>
		public void RestoreState()
		{
			longTouch = longTouchState;
			for (int i = 0; i < state.Length; i++)
			{
				objects[i + 1].body.MoveTo(state[i].position, state[i].orientation);
			}
			for (int i = 0; i < arrowState.Length; i++)
			{
				objects[i + 8].position = arrowState[i].position;
				objects[i + 8].orientation = arrowState[i].orientation;
				objects[i + 8].strength = arrowState[i].strength;
			}
			ballCollision = 0.0f;
			ResetGoal();
		}

		/// <summary>
		/// Victory tableau: the ball goes to the centre, the winning team (player 0 uses slots 2-4,
		/// player 1 uses slots 5-7) is dropped from heights 16, 24 and 32, and the losing team is
		/// moved below the field. Immovable players, parked by Set3on1 or Set1on1, are left alone.
		/// </summary>
		public void WinFormation(int player)
		{
			ResetGoal();
			longTouch = 0;
			objects[1].body.MoveTo(Vector3.UnitY * 3f, Matrix.Identity);
			// Jugadores 1
			Random rnd = new Random();
			// rnd.Next(200)/100 is integer division, giving 0 or 1, so X and Z each land at -1 or
			// 0.
			if (!objects[player * 3 + 2].body.Immovable) objects[player * 3 + 2].body.MoveTo(new Vector3(rnd.Next(200) / 100 - 1, 16.0f, rnd.Next(200) / 100 - 1), Matrix.Identity);
			if (!objects[player * 3 + 1 + 2].body.Immovable) objects[player * 3 + 1 + 2].body.MoveTo(new Vector3(rnd.Next(200) / 100 - 1, 24.0f, rnd.Next(200) / 100 - 1), Matrix.Identity);
			if (!objects[player * 3 + 2 + 2].body.Immovable) objects[player * 3 + 2 + 2].body.MoveTo(new Vector3(rnd.Next(200) / 100 - 1, 32.0f, rnd.Next(200) / 100 - 1), Matrix.Identity);
			// Copa
			objects[57].body.Immovable = false;
			objects[57].body.MoveTo(Vector3.UnitY * 60f, Matrix.Identity);
			objects[57].body.EnableBody();
			// Jugadores 2
			int player2 = player == 0 ? 1 : 0;
			if (!objects[player2 * 3 + 2].body.Immovable) objects[player2 * 3 + 2].body.MoveTo(-Vector3.UnitY * 8f, Matrix.Identity);
			if (!objects[player2 * 3 + 1 + 2].body.Immovable) objects[player2 * 3 + 1 + 2].body.MoveTo(-Vector3.UnitY * 11f, Matrix.Identity);
			if (!objects[player2 * 3 + 2 + 2].body.Immovable) objects[player2 * 3 + 2 + 2].body.MoveTo(-Vector3.UnitY * 14f, Matrix.Identity);
		}

		/// <summary>
		/// Clears both goal flags and sets the goal-kick and throw-in markers back to -1, which
		/// lets UpdateBall detect the next event.
		/// </summary>
		public void ResetGoal()
		{
			goalCheck[0] = false;
			goalCheck[1] = false;
			goalKick = -1;
			throwIn = -1;
		}

		/// <summary>
		/// Applies each player's arrow as an impulse: 20 * PLAYER_MASS * strength along the unit
		/// vector from yaw ay and elevation ax. Player slot i uses arrow slot i + 6.
		/// </summary>
		public void Push()
		{
			for (int i = 2; i < 8; i++)
			{
				// Example: strength 1, ax = 0, ay = 0 gives 20*2*1*(0, 0, 1) = (0, 0, 40). With ax
				// = Pi/2 the direction becomes straight up, (0, 1, 0).
				objects[i].body.ApplyWorldImpulse(20.0f * PLAYER_MASS * objects[i + 6].strength * new Vector3((float)(Math.Sin(objects[i + 6].ay) * Math.Cos(objects[i + 6].ax)), (float)Math.Sin(objects[i + 6].ax), (float)(Math.Cos(objects[i + 6].ay) * Math.Cos(objects[i + 6].ax))));
			}
		}

		public void DrawArrows(int player, bool draw)
		{
			drawArrows[player] = draw;
		}

		/// <summary>
		/// Only sound and touch bookkeeping happens here; returning true keeps the contact in the
		/// simulation.
		/// </summary>
		public bool BallCollisionDetection(CollisionSkin owner, CollisionSkin collidee)
		{
			// Sonido
			if (collidee.Owner == palosBody)
			{
				if (soundManager.Enabled)
				{
					// The post sound plays only when the closing speed between ball and wall is
					// above 5, so slow rolls along the wall stay silent.
					float relativeVelocity = (owner.Owner.Velocity - collidee.Owner.Velocity).Length();
					if (relativeVelocity > 5f)
						soundManager.SoundPalo();
				}
			}
			else
			{
				// Players are recognised by exact mass 2.0. The loop below then finds which slot
				// 2-7 owns the collidee and marks that player as having touched the ball.
				if (collidee.Owner.Mass == PLAYER_MASS)
				{
					if (soundManager.Enabled)
					{
						float relativeVelocity = (owner.Owner.Velocity - collidee.Owner.Velocity).Length();
						if (relativeVelocity > 5f)
							soundManager.SoundStomp();
					}

					// Touches
					for (int i = 2; i < 8; i++)
					{
						if (collidee.Owner == objects[i].body)
						{
							ballCollisionPlayer[i - 2] = true;
							ballCollisionPlayerLast = i - 2;
						}
					}
					// A touch arms the countdown only when it has run out or was reset. The first
					// touch of a throw-in or corner (longTouch 1 or 3) gets the stronger value and
					// ends the set piece by clearing longTouch.
					if (ballCollision == 0.0f)
					{
						if (longTouch == 1 || longTouch == 3)
						{
							ballCollision = BALL_COLLISION_2;
							longTouch = 0;
						}
						else
						{
							ballCollision = BALL_COLLISION;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The array itself is exposed, not a copy, so callers see live updates and must use
		/// BallCollisionPlayerClear to reset it.
		/// </summary>
		public bool[] BallCollisionPlayer
		{
			get { return ballCollisionPlayer; }
		}
		/// <summary>
		/// Clears the touched flag of all six players.
		/// </summary>
		public void BallCollisionPlayerClear()
		{
			for (int i = 0; i < 6; i++)
			{
				ballCollisionPlayer[i] = false;
			}
		}

		// Colocar
		public void AfterGoal()
		{
			// After a goal: clears the set piece, parks and disables the cup again at Y 50, moves
			// the ball and the movable players to kick-off, re-aims the arrows and clears the
			// flags.
			longTouch = 0;
			longToucher = -1;
			// Copa
			objects[57].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), Matrix.Identity);
			objects[57].body.Immovable = true;
			objects[57].body.DisableBody();
			// Cambia setup
			SetupSet(Setup.START);
			// Jugadores de pie
			PlayerStand();
			ResetGoal();
		}

		public void AfterNothing()
		{
			// Ends a play with no event: clears the set piece and the flags, then re-aims all
			// arrows at the ball and stops the ball where it is.
			longTouch = 0;
			longToucher = -1;
			ResetGoal();
			// Jugadores de pie
			PlayerStand();
		}

		public void ForceGoalKick()
		{
			// Index 0 belongs to the first team, so AfterGoalKick treats the restart as taken by
			// the second team (side 1).
			goalKick = 0;
		}

		/// <summary>
		/// The restart goes to the team that did not touch the ball last. If the last toucher was
		/// the first team (index &lt; 3), the second team restarts (side 1): a corner when the ball
		/// left at Z &gt; 0, a goal kick otherwise. For the second team it is the mirror case at Z
		/// &lt; 0 with side 0. X &gt; 0 picks corner 1, otherwise corner 2.
		/// </summary>
		public void AfterGoalKick()
		{
			int side;
			int corner = 0;
			if (goalKick >= 3)
			{
				// Hay que comprobar en qué lado y en qué portería estaba la bola.
				if (goalKickPos.Z < 0)
				{
					if (goalKickPos.X > 0)
						corner = 1;
					else
						corner = 2;
					side = 0;
				}
				else
				{
					side = 0;
				}
			}
			else
			{
				// Hay que comprobar en qué lado y en qué portería estaba la bola.
				if (goalKickPos.Z > 0)
				{
					if (goalKickPos.X > 0)
						corner = 1;
					else
						corner = 2;
					side = 1;
				}
				else
				{
					side = 1;
				}
			}

			// Example: last toucher 4, exit at (5, 1, -22). Z < 0 and X > 0 give corner 1 with
			// side 0, so CORNER_2 places the ball at (13.5, 1.5, -20.6) and makes player 2 the
			// taker, with longTouch 3.
			if (corner > 0)
			{
				longTouch = 3;
				if (corner == 1 && side == 1)
				{
					SetupSet(Setup.CORNER_0);
				}
				else if (corner == 2 && side == 1)
				{
					SetupSet(Setup.CORNER_1);
				}
				else if (corner == 1 && side == 0)
				{
					SetupSet(Setup.CORNER_2);
				}
				else if (corner == 2 && side == 0)
				{
					SetupSet(Setup.CORNER_3);
				}
			}
			else
			{
				// Goal kick: longTouch 2 makes ArrowSet keep the taker pinned behind the ball,
				// while SetupSet moves the ball and the players.
				longTouch = 2;
				if (side == 0)
				{
					SetupSet(Setup.GOALKICK_0);
				}
				else
				{
					SetupSet(Setup.GOALKICK_1);
				}
			}
			// Jugadores de pie
			PlayerStand();
			ResetGoal();
		}

		/// <summary>
		/// Normalizes dir in place, including its Y, and returns the yaw whose Push direction (sin,
		/// cos) points along it. Example: dir (0, 0, -1) gives Pi - asin(0) = Pi; dir (1, 0, 0) has
		/// Z = 0 and gives Pi/2; a zero vector gives 0.
		/// </summary>
		public float GetAngle(ref Vector3 dir)
		{
			float angle;
			dir.Normalize();

			if (dir.Z < 0.0f)
			{
				angle = MathHelper.Pi - (float)Math.Asin(dir.X);
			}
			else if (dir.Z > 0.0f)
			{
				angle = (float)Math.Asin(dir.X);
			}
			else
			{
				if (dir.X > 0.0f)
					angle = MathHelper.PiOver2;
				else if (dir.X < 0.0f)
					angle = -MathHelper.PiOver2;
				else
					angle = 0.0f;
			}
			return angle;
		}

		/// <summary>
		/// Gives the throw to the other team's player nearest the exit point. The ball is put 13.5
		/// from the centre line on the exit side and the thrower at 16 beyond it; both are then
		/// nudged along Z until nobody overlaps.
		/// </summary>
		public void AfterThrowIn()
		{
			// Elegir el jugador más cercano de nuestro equipo
			int nearest = 0;
			float distance = float.PositiveInfinity;
			int offset;
			float candidateDistance;
			// A last toucher of 3 or more is on the second team, so offset 0 searches the first
			// team's slots 2-4; otherwise slots 5-7 are searched. Ties keep the earlier player
			// because the comparison is strict.
			if (throwIn >= 3) offset = 0;
			else offset = 1;
			for (int p = offset * 3; p < 3 + offset * 3; p++)
			{
				candidateDistance = (objects[p + 2].body.Position - throwInPos).Length();
				if (candidateDistance < distance)
				{
					distance = candidateDistance;
					nearest = p;
				}
			}
			// Colocar el ínico y el jugador
			objects[1].body.MoveTo(new Vector3(throwInPos.X > 0f ? 13.5f : -13.5f, 1.5f, throwInPos.Z), objects[1].body.Orientation);
			// The thrower goes outside the side line at X ±16 on the ball's Z. Example: throwInPos
			// X 15.2 puts the ball at X 13.5 and the player at X 16.
			objects[nearest + 2].body.MoveTo(new Vector3(objects[1].body.Position.X > 0 ? 16f : -16f, objects[1].body.Position.Y, objects[1].body.Position.Z), Matrix.Identity);
			longToucher = nearest;
			longTouch = 1;
			// Ponerle en su lado
			PlayerStand();
			// The nudge direction depends on where the throw is: Z > 10 moves down, 0..10 up,
			// -10..0 down, below -10 up. Each direction steers away from the nearer goal line or
			// the centre.
			if (throwInPos.Z > 10.0f)
			{
				Rearrange(RearrangeDir.DOWN, nearest);
			}
			else if (throwInPos.Z >= 0.0f)
			{
				Rearrange(RearrangeDir.UP, nearest);
			}
			else if (throwInPos.Z >= -10.0f)
			{
				Rearrange(RearrangeDir.DOWN, nearest);
			}
			else
			{
				Rearrange(RearrangeDir.UP, nearest);
			}
			// Jugadores de pie
			PlayerStand();
			ResetGoal();
		}

		/// <summary>
		/// Both first-team fielders become movable again. The second team's slots 5 and 6 are
		/// parked at Y 50 as immovable, so SetupSet skips them and only slot 7 plays. NextArrow and
		/// PreviousArrow then stop cycling for side 1 because slot 5 is immovable.
		/// </summary>
		public void Set3on1()
		{
			objects[2].body.Immovable = false;
			objects[3].body.Immovable = false;

			// Player 2 is removed from its position to avoid interfere with the jugement floor
			objects[5].body.Immovable = true;
			objects[5].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), objects[5].body.Orientation);
			objects[6].body.Immovable = true;
			objects[6].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), objects[6].body.Orientation);
			SetupSet(Setup.START);
			PlayerStand();
		}

		/// <summary>
		/// Parks slots 2, 3, 5 and 6 at Y 50 as immovable, leaving slots 4 and 7 as the only
		/// players, so arrow cycling is disabled for both sides.
		/// </summary>
		public void Set1on1()
		{
			// Player 2 can't move longer
			objects[2].body.Immovable = true;
			objects[2].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), objects[2].body.Orientation);
			objects[3].body.Immovable = true;
			objects[3].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), objects[3].body.Orientation);

			// Player 2 is removed from its position to avoid interfere with the jugement floor
			objects[5].body.Immovable = true;
			objects[5].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), objects[5].body.Orientation);
			objects[6].body.Immovable = true;
			objects[6].body.MoveTo(new Vector3(0.0f, 50.0f, 0.0f), objects[6].body.Orientation);
			SetupSet(Setup.START);
			PlayerStand();
		}

		/// <summary>
		/// Frees all four parked slots and moves every player to kick-off. SetupSet skips only
		/// immovable bodies, so the freeing must come first.
		/// </summary>
		public void Set3on3()
		{
			objects[2].body.Immovable = false;
			objects[3].body.Immovable = false;
			objects[5].body.Immovable = false;
			objects[6].body.Immovable = false;
			SetupSet(Setup.START);
			PlayerStand();
		}

		/// <summary>
		/// True while the ice surface is active.
		/// </summary>
		public bool OnIce()
		{
			return slipping;
		}

		/// <summary>
		/// Ice lowers the floor's static and dynamic roughness from 1.0 to 0.2 and swaps the outer
		/// walls for the inner fences; grass reverses both. Draw and DrawShadow also use slipping
		/// to choose the field and fence meshes.
		/// </summary>
		public void SetSlipping(bool value)
		{
			if (value)
			{
				objects[0].body.CollisionSkin.SetMaterialProperties(floorId, new MaterialProperties(0.7f, 0.2f, 0.2f));
				slipping = true;
				objects[62].body.EnableBody();
				palosBody.DisableBody();
			}
			else
			{
				objects[0].body.CollisionSkin.SetMaterialProperties(floorId, new MaterialProperties(0.7f, 1.0f, 1.0f));
				slipping = false;
				objects[62].body.DisableBody();
				palosBody.EnableBody();
			}
		}

		/// <summary>
		/// Ball and player layouts applied by SetupSet. The CORNER and GOALKICK values are chosen
		/// by AfterGoalKick; START is used for kick-off.
		/// </summary>
		public enum Setup 
		{ CORNER_0, CORNER_1, CORNER_2, CORNER_3, GOALKICK_0, GOALKICK_1, START };
		// Funciones de auxílio
		private void SetupSet(Setup setup)
		{
			float[,] playerPositions; // Para setup corner
			Vector3 ballPosition;
			// Each case chooses a ball position, six player positions (rows in slot order 2-7)
			// and, for set pieces, longToucher. The taker's row is the one placed next to the
			// ball, such as row 5 at (16, 20.6) for CORNER_0.
			switch (setup)
			{
			// CORNER_0: ball in the positive-Z, positive-X corner. The second team's last player
			// (index 5) takes it from X 16, beyond the ball at 13.5.
			case Setup.CORNER_0:
				ballPosition = new Vector3(13.5f, 1.5f, 20.6f);
				playerPositions = new float[6, 2] {
					{ 0.0f, 20.0f }, { 7.0f, 16.0f }, { -3f, 16f },
					{ 3.0f, 12.0f }, { -3.0f, 12.0f }, { 16f, 20.6f } };
				longToucher = 5;
				break;
			case Setup.CORNER_1:
				ballPosition = new Vector3(-13.5f, 1.5f, 20.6f);
				playerPositions = new float[6, 2] {
					{ 0.0f, 20.0f }, { 3.0f, 16.0f}, { -7.0f, 16f },
					{ 3.0f, 12.0f }, { -3.0f, 12.0f }, { -16.0f, 20.6f } };
				longToucher = 5;
				break;
			case Setup.CORNER_2:
				ballPosition = new Vector3(13.5f, 1.5f, -20.6f);
				playerPositions = new float[6, 2] {
					{ 3.0f, -12.0f }, { -3.0f, -12.0f }, { 16f, -20.6f },
					{ 0.0f, -20.0f }, { 7.0f, -16.0f }, { -3f, -16f} };
				longToucher = 2;
				break;
			case Setup.CORNER_3:
				ballPosition = new Vector3(-13.5f, 1.5f, -20.6f);
				playerPositions = new float[6, 2] {
					{ 3.0f, -12.0f }, { -3.0f, -12.0f }, { -16.0f, -20.6f },
					{ 0.0f, -20.0f }, { 3.0f, -16.0f }, { -7f, -16f} };
				longToucher = 2;
				break;
			// GOALKICK_0: the ball sits at (7, 16) in front of the positive-Z goal with player
			// index 2 behind it at (7, 19). GOALKICK_1 mirrors this at (-7, -16) with index 5.
			case Setup.GOALKICK_0:
				ballPosition = new Vector3(7f, 1.5f, 16f);
				playerPositions = new float[6, 2] {
					{ -7.0f, 7.0f }, { 0.0f, -2.0f }, { 7f, 19f },
					{ -7f, -7f }, { 7f, -7f }, { 0.0f, 3f } };
				longToucher = 2;
				break;
			case Setup.GOALKICK_1:
				ballPosition = new Vector3(-7f, 1.5f, -16f);
				playerPositions = new float[6, 2] {
					{ -7.0f, 7.0f }, { 7.0f, 7.0f }, { 0.0f, -3f },
					{ 7f, -7f }, { 0.0f, 2f }, { -7f, -19f } };
				longToucher = 5;
				break;
			default: // START
				ballPosition = new Vector3(0.0f, 1.5f, 0.0f);
				playerPositions = new float[6, 2] {
					{ -7.0f, 12.0f }, { 7.0f, 12.0f }, { 0.0f, 6.0f },
					{ -7.0f, -12.0f }, { 7.0f, -12.0f }, { 0.0f, -6.0f } };
				break;
			}
			// The ball keeps its current orientation. Players flagged immovable (parked by Set3on1
			// or Set1on1) stay where they are.
			objects[1].body.MoveTo(ballPosition, objects[1].body.Orientation);
			for (int i = 0; i < 6; i++)
			{
				if (!objects[i + 2].body.Immovable)
					objects[i + 2].body.MoveTo(new Vector3(playerPositions[i, 0], 1.5f, playerPositions[i, 1]), objects[i + 2].body.Orientation);
			}
		}

		/// <summary>
		/// Up to 20 steps of 0.5 along Z (at most 10 units) moving the ball and the given player
		/// together. It stops as soon as CheckOverlapping reports no clash, and after 20 tries it
		/// leaves them where they are.
		/// </summary>
		private void Rearrange(RearrangeDir dir, int player)
		{
			int attempts = 20;
			while (attempts > 0)
			{
				attempts--;

				if (!CheckOverlapping(player))
					break;

				if (dir == RearrangeDir.DOWN)
				{
					objects[1].body.MoveTo(objects[1].body.Position - 0.5f * Vector3.UnitZ, objects[1].body.Orientation);
					objects[2 + player].body.MoveTo(objects[2 + player].body.Position - 0.5f * Vector3.UnitZ, objects[2 + player].body.Orientation);
				}
				else if (dir == RearrangeDir.UP)
				{
					objects[1].body.MoveTo(objects[1].body.Position + 0.5f * Vector3.UnitZ, objects[1].body.Orientation);
					objects[2 + player].body.MoveTo(objects[2 + player].body.Position + 0.5f * Vector3.UnitZ, objects[2 + player].body.Orientation);
				}
			}
		}
		/// <summary>
		/// Returns whichever of the two player indices is closer to the ball; on a tie it returns
		/// b.
		/// </summary>
		private int NearestPlayer(int a, int b)
		{
			float da, db;

			da = (objects[a + 2].body.Position - objects[1].body.Position).Length();
			db = (objects[b + 2].body.Position - objects[1].body.Position).Length();

			if (da < db)
				return a;
			else
				return b;
		}
		/// <summary>
		/// Uses square footprints of 2 in X and Z. It reports true if any other player is within
		/// that distance of the given player or of the ball. Y is ignored, so a parked player at Y
		/// 50 still counts if its X and Z are close.
		/// </summary>
		private bool CheckOverlapping(int player)
		{
			Vector3 distance;
			for (int p = 0; p < 6; p++)
			{
				if (p != player)
				{
					distance = objects[p + 2].body.Position - objects[player + 2].body.Position;
					if (Math.Abs(distance.X) < 2.0f && Math.Abs(distance.Z) < 2.0f)
					{
						return true;
					}
					distance = objects[p + 2].body.Position - objects[1].body.Position;
					if (Math.Abs(distance.X) < 2.0f && Math.Abs(distance.Z) < 2.0f)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Re-aims all six arrows flat at the ball with strength 1. Through ArrowSet this also
		/// turns each player to face the ball and repositions a set-piece taker. It then zeroes the
		/// ball's velocity, spin and impulse countdown so the next play starts still.
		/// </summary>
		public void PlayerStand()
		{
			Vector3 dir;
			float angle;

			for (int i = 0; i < 6; i++)
			{
				dir = objects[1].body.Position - objects[2 + i].body.Position;
				angle = GetAngle(ref dir);
				ArrowSet(i, 0.0f, angle, 1.0f);
			}

			// No colisa
			ballCollision = 0.0f;
			// Sin velocidad
			objects[1].body.AngularVelocity = Vector3.Zero;
			objects[1].body.Velocity = Vector3.Zero;
		}
		///
		/// Poned a todos los jugadores de pie
		///
		public void PlayerStand2()
		{
			Matrix orientation;
			Vector3 up;
			Vector3 look;
			Vector3 left;

			// Builds each player's upright orientation from world up and the flattened direction
			// from the ball to the player. A player exactly on the ball's position is skipped to
			// avoid normalizing a zero vector.
			for (int i = 0; i < 6; i++)
			{
				// Esperemos a que pare de girar y poner la orientación de pie
				up = Vector3.UnitY;
				look = objects[2 + i].body.Position - objects[1].body.Position;

				if (look.Length() > 0.0f)
				{
					// Y is zeroed first, so the following dot-product subtraction removes nothing
					// more and the vector is already horizontal.
					look.Y = 0.0f;
					look = look - Vector3.Dot(look, up) * up;
					look = Vector3.Normalize(look);
					left = Vector3.Cross(up, look);

					orientation = Matrix.Identity;
					orientation.Left = left;
					orientation.Up = up;
					orientation.Forward = look;

					objects[2 + i].body.MoveTo(objects[2 + i].body.Position, orientation);
				}
			}
			// Para las flechas
			for (int i = 0; i < 6; i++)
			{
				// Moves each arrow to its player so the arrows follow any bodies that shifted.
				objects[8 + i].position = objects[2 + i].body.Position;
			}
			// No colisa
			ballCollision = 0.0f;
		}

		///
		/// Mover la flecha seleccionada con los D-Pad
		///
		public void ArrowMove(float x, float y)
		{
			// Cálculos sobre la dirección de la flecha
			objects[8 + selectedArrow].ax += x / 50.0f;
			// Elevation moves 1/50 rad per unit of input and is clamped to 0..Pi/2, from flat to
			// straight up.
			if (objects[8 + selectedArrow].ax < 0.0f)
			{
				objects[8 + selectedArrow].ax = 0.0f;
			}
			else if (objects[8 + selectedArrow].ax >= MathHelper.PiOver2)
			{
				objects[8 + selectedArrow].ax = MathHelper.PiOver2;
			}
			// Yaw is left unbounded; sin and cos in Push and ArrowSet handle any multiple of 2 Pi.
			objects[8 + selectedArrow].ay += y / 50.0f;

			ArrowSet(selectedArrow, objects[8 + selectedArrow].ax, objects[8 + selectedArrow].ay, objects[8 + selectedArrow].strength);
		}
		///
		/// Poner las flechas y también al tío si está tocado
		///
		public void ArrowSet(int arrow, float x, float y, float strength)
		{
			// Flecha
			objects[8 + arrow].ax = x;
			objects[8 + arrow].ay = y;
			objects[8 + arrow].strength = strength;
			// The arrow model is tilted up by ax and then turned by ay. The player body gets the
			// yaw only, so it stays upright.
			objects[8 + arrow].orientation = Matrix.CreateRotationX(-objects[8 + arrow].ax) * Matrix.CreateRotationY(objects[8 + arrow].ay);
			// Jugador
			Matrix orientation = Matrix.CreateRotationY(objects[8 + arrow].ay);
			// During a throw-in or corner, the taker is kept on the side line behind the ball and
			// shifted 2*cos(yaw) along Z. A throw-in also resets the strength to 1, so
			// ArrowStrength changes are undone on the next ArrowSet.
			if (longTouch == 1 || longTouch == 3)
			{
				if (arrow == longToucher)
				{
					if (longTouch == 1)
						objects[8 + arrow].strength = 1.0f;
					// Example: ball at X 13.5, Z 5 and yaw 0 put the taker at (16, ballY, 3); yaw
					// Pi puts it at Z 7, on the other side of the ball.
					objects[2 + arrow].body.Position = new Vector3(objects[1].body.Position.X > 0 ? 16f : -16f, objects[1].body.Position.Y, objects[1].body.Position.Z) - Vector3.UnitZ * 2.0f * (float)Math.Cos(y);
				}
			}
			else if (longTouch == 2)
			{
				if (arrow == longToucher)
				{
					// Goal kick: the taker is held at X ±7 and Z ±19 (signs from the ball's Z
					// half) and shifted 2*sin(yaw) along X. Yaw Pi/2 on the negative side gives X
					// -9.
					objects[2 + arrow].body.Position = new Vector3(objects[1].body.Position.Z < 0 ? -7f : 7f, objects[1].body.Position.Y, objects[1].body.Position.Z < 0 ? -19f : 19f) - Vector3.UnitX * 2.0f * (float)Math.Sin(y);
				}
			}
			// The arrow always snaps onto the player, so UpdateWorld draws it at the body's
			// centre.
			objects[8 + arrow].position = objects[2 + arrow].body.Position;
			objects[2 + arrow].body.MoveTo(objects[2 + arrow].body.Position, orientation);
		}

		/// 
		/// Variar el empuje de la flecha seleccionada
		///
		public void ArrowStrength(float d)
		{
			// Cálculos sobre la fuerza de la flecha
			objects[8 + selectedArrow].strength += d / 50.0f;
			// Strength moves by d/50 per call and is clamped to 0.75..2.0. Example: 1.99 + 1/50 =
			// 2.01 is clamped to 2.0.
			if (objects[8 + selectedArrow].strength > MAX_STRENGTH)
			{
				objects[8 + selectedArrow].strength = MAX_STRENGTH;
			}
			else if (objects[8 + selectedArrow].strength < MIN_STRENGTH)
			{
				objects[8 + selectedArrow].strength = MIN_STRENGTH;
			}
		}

		/// <summary>
		/// Side 0 cycles 0, 1, 2, 0 and side 1 cycles 3, 4, 5, 3. Cycling is skipped when the
		/// team's first slot (2 or 5) is immovable, as after Set1on1 or Set3on1, so the lone
		/// player's arrow stays selected.
		/// </summary>
		public void NextArrow(int side)
		{
			if (side == 0)
			{
				if (!objects[2].body.Immovable)
				{
					selectedArrow++;
					if (selectedArrow >= 3)
					{
						selectedArrow = 0;
					}
				}
			}
			else
			{
				if (!objects[5].body.Immovable)
				{
					selectedArrow++;
					if (selectedArrow >= 6)
					{
						selectedArrow = 3;
					}
				}
			}
		}

		/// <summary>
		/// The reverse cycle of NextArrow: side 0 goes 2, 1, 0, 2 and side 1 goes 5, 4, 3, 5, under
		/// the same immovable check.
		/// </summary>
		public void PreviousArrow(int side)
		{
			if (side == 0)
			{
				if (!objects[2].body.Immovable)
				{
					selectedArrow--;
					if (selectedArrow < 0)
					{
						selectedArrow = 2;
					}
				}
			}
			else
			{
				if (!objects[5].body.Immovable)
				{
					selectedArrow--;
					if (selectedArrow < 3)
					{
						selectedArrow = 5;
					}
				}
			}
		}

		/// <summary>
		/// Sets the index directly. The arrow methods index objects[8 + selectedArrow], so it must
		/// be 0-5.
		/// </summary>
		public void SelectedArrow(int arrow)
		{
			selectedArrow = arrow;
		}

		/// <summary>
		/// Puts all six arrows back to flat, strength 1, the first team aimed at negative Z and the
		/// second at positive Z, as in the constructor.
		/// </summary>
		public void ResetArrows()
		{
			// Sin touch
			ArrowSet(0, 0.0f, MathHelper.Pi, 1.0f);
			ArrowSet(1, 0.0f, MathHelper.Pi, 1.0f);
			ArrowSet(2, 0.0f, MathHelper.Pi, 1.0f);
			ArrowSet(3, 0.0f, 0.0f, 1.0f);
			ArrowSet(4, 0.0f, 0.0f, 1.0f);
			ArrowSet(5, 0.0f, 0.0f, 1.0f);
		}

		///
		/// Accesor de la posición de la flecha seleccionada
		///
		public Vector3 CurrentArrowPosition
		{
			// Returns the selected arrow's stored position, which ArrowSet keeps equal to its
			// player's body position.
			get { return objects[8 + selectedArrow].position; }
		}

		///
		/// Accesor de la posición del balón
		///
		public Vector3 BallPosition
		{
			get { return objects[1].body.Position; }
		}

		///
		/// Accesor de la posición del jugador
		///
		public Vector3 PlayerPosition(int player)
		{
			// player is 0-5 and maps to body slot 2 + player.
			return objects[2 + player].body.Position;
		}

		///
		///	Accesor de la posición de las porterías
		///
		public Vector3 GoalPosition(int side)
		{
			// Side 0 returns the point in front of the positive-Z goal and side 1 the negative-Z
			// one, both at ball height 1.5 and 20 from the centre.
			if (side == 0)
				return new Vector3(0.0f, 1.5f, 20.0f);
			else
				return new Vector3(0.0f, 1.5f, -20.0f);

		}

		///
		/// Comprobar que la simulación se ha estabilizado
		///
		public bool NoMovement()
		{
			// The play counts as settled when the ball and all six players move and spin at 0.5 or
			// less and none has an upward force. Parked immovable players are checked too.
			Vector3 v;
			for (int i = 1; i <= 7; i++)
			{
				v = objects[i].body.Velocity;
				if (v.Length() > 0.5f || objects[i].body.AngularVelocity.Length() > 0.5f || objects[i].body.Force.Y > 0.0f)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Each team advances its style 0-31 times. NextTeam skips missing textures and the
		/// opponent's style, so the two teams never end up with the same style.
		/// </summary>
		public void RandomTeams()
		{
			Random r = new Random();
			int n = r.Next(32);
			for (int i = 0; i < n; i++)
				NextTeam(0);
			n = r.Next(32);
			for (int i = 0; i < n; i++)
				NextTeam(1);
		}

		/// <summary>
		/// Steps the team's lead style forward until it reaches a loaded texture that differs from
		/// the other team's lead style, then copies it to the two teammates. The loop assumes at
		/// least one such texture exists.
		/// </summary>
		public void NextTeam(int player)
		{
			bool found = true;
			int p2;
			if (player == 0) p2 = 1;
			else p2 = 0;
			while (found)
			{
				objects[2 + player * 3].style++;
				// Wraps 32 to 1; slot 0 of playerTextures is never used.
				if (objects[2 + player * 3].style == 33) objects[2 + player * 3].style = 1;
				if (playerTextures[objects[2 + player * 3].style] != null && objects[2 + player * 3].style != objects[2 + p2 * 3].style)
					found = false;
			}
			// Only the lead slot (2 or 5) is compared against the other team, so the teammates
			// must be kept in step here.
			objects[3 + player * 3].style = objects[2 + player * 3].style;
			objects[4 + player * 3].style = objects[2 + player * 3].style;
		}

		/// <summary>
		/// Same search as NextTeam, run backwards, with 0 wrapping to 32.
		/// </summary>
		public void PreviousTeam(int player)
		{
			bool found = true;
			int p2;
			if (player == 0) p2 = 1;
			else p2 = 0;
			while (found)
			{
				objects[2 + player * 3].style--;
				if (objects[2 + player * 3].style == 0) objects[2 + player * 3].style = 32;
				if (playerTextures[objects[2 + player * 3].style] != null && objects[2 + player * 3].style != objects[2 + p2 * 3].style)
					found = false;
			}
			objects[3 + player * 3].style = objects[2 + player * 3].style;
			objects[4 + player * 3].style = objects[2 + player * 3].style;
		}

		/// <summary>
		/// Draws each slot under rules chosen by model type. Players get their team texture;
		/// arrows, the pin, the cup and texts have visibility rules; grass, ice and fence meshes
		/// follow slipping. The comparison with TEXT_PRESSSTART relies on every text type coming at
		/// or after it in ModelType.
		/// </summary>
		public void Draw()
		{
			for (int i = 0; i < objects.Length; i++)
			{
				if (objects[i].modelType == ModelType.LAST)
					continue;
				if (objects[i].modelType == ModelType.GRASS_FIELD && slipping)
					continue;
				if (objects[i].modelType == ModelType.ICE_FIELD && !slipping)
					continue;
				if (objects[i].modelType == ModelType.FENCES && !slipping)
					continue;
				if (objects[i].modelType == ModelType.PLAYER)
				{
					game.DrawModel(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms, ref playerTextures[objects[i].style]);
				}
				else if (objects[i].modelType == ModelType.ARROW)
				{
					if (drawArrows[0])
						game.DrawModel(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
				}
				else if (objects[i].modelType == ModelType.ARROW2)
				{
					if (drawArrows[1])
						game.DrawModel(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
				}
				else if (objects[i].modelType >= ModelType.TEXT_PRESSSTART)
				{
					// Textos aparte
					if (DrawText(objects[i].modelType))
						game.DrawModel(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
				}
				else if (objects[i].modelType == ModelType.PIN)
				{
					// While both teams' arrows are visible, the pin is hidden, since no single
					// selected arrow is being marked.
					if (!(drawArrows[0] && drawArrows[1])) // No si se dibujan las dos flechas
						game.DrawModel(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
				}
				else if (objects[i].modelType == ModelType.CUP)
				{
					// The cup is drawn only in the three win states, while it drops during
					// WinFormation.
					if (gameState.Name == StateName.PLAYER_1_WINS || gameState.Name == StateName.PLAYER_2_WINS || gameState.Name == StateName.CPU_WINS)
						game.DrawModel(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
				}
				else
				{
					game.DrawModel(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
				}
			}
		}

		/// <summary>
		/// Chooses the texts for the current game state: title texts, menu options, team-selection
		/// prompts, pause options, and during play the team labels and the one digit per team
		/// matching the score. The OUT and GOAL labels appear only while pushing, once the matching
		/// flag is set.
		/// </summary>
		private bool DrawText(ModelType type)
		{
			bool draw = false;
			switch (gameState.Name)
			{
			case StateName.LOADING_2:
				if (type == ModelType.TEXT_PRESSSTART)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_CREATEDBY)
				{
					draw = true;
				}
				break;
			case StateName.PRESS_START:
				if (type == ModelType.TEXT_PRESSSTART)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_CREATEDBY)
				{
					draw = true;
				}
				break;
			case StateName.SELECT_SURFACE:
				if (type == ModelType.TEXT_GRASS)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_ICE)
				{
					draw = true;
				}
				break;
			case StateName.SELECT_NUMBER:
				if (type == ModelType.TEXT_3ON3)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_3ON1)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_1ON1)
				{
					draw = true;
				}
				break;
			case StateName.SELECT_MODE:
				if (type == ModelType.TEXT_VSCPU)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_2PLAYERS)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_EXIT)
				{
					draw = true;
				}
				break;
			case StateName.EXITQUESTION:
				if (type == ModelType.TEXT_YES)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_NO)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_SURE)
				{
					draw = true;
				}
				break;
			case StateName.PLAYER_1_SELECT_TEAM:
				if (type == ModelType.TEXT_SELECTTEAM1)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_PLAYER1SELECT)
				{
					draw = true;
				}
				break;
			case StateName.PLAYER_2_PRESS_START:
				if (type == ModelType.TEXT_PRESSSTART2)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_PLAYER2SELECT)
				{
					draw = true;
				}
				break;
			case StateName.PLAYER_2_SELECT_TEAM:
				if (type == ModelType.TEXT_SELECTTEAM2)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_PLAYER2SELECT)
				{
					draw = true;
				}
				break;
			case StateName.PAUSE:
				if (type == ModelType.TEXT_CONTINUE)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_EXIT_2)
				{
					draw = true;
				}
				break;

			case StateName.PLAYER_1_MOVES:
			case StateName.PLAYER_2_MOVES:
			case StateName.IA_THINKING:
			case StateName.WAIT_INPUT_TO_PUSH:
			case StateName.PUSHING:
			case StateName.PUSH_EFFECT:
				if (type == ModelType.TEXT_PLAYER1)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_PLAYER2 && gameState.NumPlayers == 2)
				{
					draw = true;
				}
				else if (type == ModelType.TEXT_CPU && gameState.NumPlayers == 1)
				{
					draw = true;
				}
				else if (type >= ModelType.TEXT_0_1)
				{
					// Each digit model is drawn only when its team's score equals its value.
					// Example: with score 2-0, only TEXT_2_1 and TEXT_0_2 are drawn on each board.
					if (type == ModelType.TEXT_0_1 && score.Get(0) == 0)
					{
						draw = true;
					}
					else if (type == ModelType.TEXT_1_1 && score.Get(0) == 1)
					{
						draw = true;
					}
					else if (type == ModelType.TEXT_2_1 && score.Get(0) == 2)
					{
						draw = true;
					}
					else if (type == ModelType.TEXT_3_1 && score.Get(0) == 3)
					{
						draw = true;
					}
					else if (type == ModelType.TEXT_0_2 && score.Get(1) == 0)
					{
						draw = true;
					}
					else if (type == ModelType.TEXT_1_2 && score.Get(1) == 1)
					{
						draw = true;
					}
					else if (type == ModelType.TEXT_2_2 && score.Get(1) == 2)
					{
						draw = true;
					}
					else if (type == ModelType.TEXT_3_2 && score.Get(1) == 3)
					{
						draw = true;
					}
				}
				break;
			}
			// Checked after the switch so the OUT and GOAL overlays can be added in the PUSHING
			// state on top of the labels chosen above.
			if (gameState.Name == StateName.PUSHING)
			{
				if (type == ModelType.TEXT_OUT)
				{
					if (ThrowIn() || GoalKick())
					{
						draw = true;
					}
				}
				else if (type == ModelType.TEXT_GOAL)
				{
					if (Goal())
					{
						draw = true;
					}
				}
			}

			return draw;
		}

		/// <summary>
		/// Applies the same visibility rules as Draw but sends visible objects to the shadow pass.
		/// Texts are decided by DrawText and then skipped by continue; everything else that
		/// survives the filters reaches the final DrawShadow.
		/// </summary>
		public void DrawShadow()
		{
			for (int i = 0; i < objects.Length; i++)
			{
				if (objects[i].modelType == ModelType.LAST)
					continue;
				if (objects[i].modelType == ModelType.GRASS_FIELD && slipping)
					continue;
				if (objects[i].modelType == ModelType.ICE_FIELD && !slipping)
					continue;
				if (objects[i].modelType == ModelType.FENCES && !slipping)
					continue;
				if (objects[i].modelType == ModelType.ARROW)
				{
					if (!drawArrows[0])
						continue;
				}
				else if (objects[i].modelType == ModelType.ARROW2)
				{
					if (!drawArrows[1])
						continue;
				}
				else if (objects[i].modelType == ModelType.PIN)
				{
					if (drawArrows[0] && drawArrows[1]) // No si se dibujan las dos flechas
						continue;
				}
				else if (objects[i].modelType == ModelType.CUP)
				{
					if (gameState.Name != StateName.PLAYER_1_WINS && gameState.Name != StateName.PLAYER_2_WINS && gameState.Name != StateName.CPU_WINS)
						continue;
				}
				else if (objects[i].modelType >= ModelType.TEXT_PRESSSTART)
				{
					// Textos aparte
					if (DrawText(objects[i].modelType))
						game.DrawShadow(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
					// Prevents the text object from reaching the generic DrawShadow call below a
					// second time.
					continue;
				}
				game.DrawShadow(ref models[(int)objects[i].modelType].model, ref objects[i].world, ref models[(int)objects[i].modelType].boneTransforms);
			}
		}

		/// <summary>
		/// Creates the debug line effect and sets the device's vertex declaration to
		/// VertexPositionColor, the vertex type that DrawDebug's line strip uses.
		/// </summary>
		public void DebugInit()
		{
			vertexData = new List<VertexPositionColor>();

			basicEffect = new BasicEffect(game.GraphicsDevice, null);
			game.GraphicsDevice.VertexDeclaration = new VertexDeclaration(game.GraphicsDevice, VertexPositionColor.VertexElements);
		}
		/// <summary>
		/// Draws everything queued since the last call as one line strip in the game camera's view,
		/// then empties the queue. A strip of n vertices has n - 1 segments.
		/// </summary>
		public void DrawDebug()
		{
			if (vertexData.Count == 0) return;

			basicEffect.AmbientLightColor = Vector3.One;
			basicEffect.View = game.Camera.viewMatrix;
			basicEffect.Projection = game.Camera.projectionMatrix;
			basicEffect.VertexColorEnabled = true;

			basicEffect.Begin();
			foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				// An empty queue returns early above, because Count - 1 primitives would be -1.
				game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, vertexData.ToArray(), 0, vertexData.Count - 1);
				pass.End();
			}
			basicEffect.End();
			// Vaciar el array
			vertexData.Clear();
		}

		/// <summary>
		/// Appends a shape to the shared strip. Between shapes it inserts two vertices with a fully
		/// transparent colour: one at the previous end and one at the new start, so the joining
		/// segment does not show.
		/// </summary>
		public void DrawShape(VertexPositionColor[] shape)
		{
			// Separador
			if (vertexData.Count > 0)
			{
				Vector3 last = vertexData[vertexData.Count - 1].Position;
				vertexData.Add(new VertexPositionColor(last, new Color(0, 0, 0, 0)));
				vertexData.Add(new VertexPositionColor(shape[0].Position, new Color(0, 0, 0, 0)));
			}
			foreach (VertexPositionColor v in shape)
			{
				vertexData.Add(v);
			}
		}
	}
}

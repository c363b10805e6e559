using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Goal
{
    /// <summary>
    /// Structure to store our camera information.
    /// </summary>
    public struct Camera
    {
        public const float DOLLYING_SPEED = 0.1f;
        public const float ROTATION_SPEED = 0.5f;
        public const float MOUSEWHEEL_SPEED = 2.0f;
        public const float TRACKING_SPEED = 0.02f;

        public float fovy, znear, zfar, offset;
        public float maxZoom, minZoom;

        public Vector2 rotation, translate;

        public Vector3 position, target, futureTarget, viewDir;

        public Quaternion orientation, oldOrientation;

        public Matrix viewMatrix, projectionMatrix;
    }

    /// <summary>
    /// This struct stores information about the shadow mapping directional light.
    /// Usually the light follows the ball and it is shifted a bit to the direction
    /// player one is pointing to.
    /// </summary>
    public struct DirectionalLight
    {
        public Vector2 rotation;
        public Vector3 direction;
        public Vector4 color;
        public Matrix viewMatrix, projectionMatrix;
    }

    /// <summary>
    /// Enumerates all of possible model types.
    /// </summary>
    public enum ModelType
    {
        //
        // this has to correspond to the order in which it appears
        // in the "models" array.
        //

        FIELD,
        ICE_FIELD,
        GRASS_FIELD,
        FENCES,
        BALL,
        PLAYER,
        ARROW, ARROW2,
        PIN, CUP,
        TEXT_PRESSSTART,
        TEXT_PRESSSTART2,
        TEXT_CREATEDBY,
        TEXT_VSCPU,
        TEXT_2PLAYERS,
        TEXT_SELECTTEAM1,
        TEXT_SELECTTEAM2,
        TEXT_PLAYER1SELECT,
        TEXT_PLAYER2SELECT,
        TEXT_CPUEASY,
        TEXT_CPUHARD,
        TEXT_PLAYER1,
        TEXT_PLAYER2,
        TEXT_CPU,
        TEXT_CONTINUE,
        TEXT_EXIT,
        TEXT_EXIT_2,
        TEXT_BUYGAME,
        TEXT_TRIALMODE,
        TEXT_SURE,
        TEXT_YES,
        TEXT_NO,
        TEXT_OUT,
        TEXT_GOAL,
        TEXT_0_1, TEXT_1_1, TEXT_2_1, TEXT_3_1,
        TEXT_0_2, TEXT_1_2, TEXT_2_2, TEXT_3_2,
        TEXT_GRASS,
        TEXT_ICE,
        TEXT_3ON3,
        TEXT_3ON1,
        TEXT_1ON1,
        /// <summary>
        /// LAST is a count marker and stands for no model.
        /// </summary>
        LAST
    }

    /// <summary>
    /// Direction in which items are rearranged.
    /// </summary>
    public enum RearrangeDir
    {
        UP,
        DOWN
    }

    /// <summary>
    /// Possible placements of the players and the ball on the field.
    /// </summary>
    public enum Setup
    {
        CORNER_0,
        CORNER_1,
        CORNER_2,
        CORNER_3,
        GOALKICK_0,
        GOALKICK_1,
        START
    }

    /// <summary>
    /// Shadow rendering techniques.
    /// </summary>
    public enum ShadowTechnique
    {
        None,
        ShadowMapping,
        ShadowMappingWith2x2PercentageCloserFiltering,
        ShadowMappingWith3x3PercentageCloserFiltering
    }

    /// <summary>
    /// Stores information about the style that any graphic object will have when being drawn.
    /// </summary>
    public struct Material
    {
        public Effect effect;
        public Vector4 ambient, diffuse;
    }

    /// <summary>
    /// Stores information about a 3D model.
    /// </summary>
    public struct ModelStruct
    {
        public Model model;
        public Matrix[] boneTransforms;
    }

    public struct ObjectState
    {
        public Vector3 position;
        public Matrix orientation;
    }

    public struct ArrowState
    {
        public Vector3 position;
        public Matrix orientation;
        /// <summary>
        /// Strength of the push, which the CPU draws between 1 and 2.
        /// </summary>
        public float strength;
    }

    public struct ObjectStruct
    {
        public Body body; // physics
        public ModelType modelType;
        public Matrix world;
        public int style;

        public Vector3 position;
        public Matrix orientation;

        /// <summary>
        /// ax and ay hold the arrow's two angles, matching the first-angle and direction values the
        /// CPU sets.
        /// </summary>
        public float ax, ay;
        public float strength;
    }
} // namespaces

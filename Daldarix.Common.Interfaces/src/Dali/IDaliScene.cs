/*
 * Declares a scene-building API made of Begin/End (or Use/End) pairs for groups, frames, options,
 * cameras, images, outputs, objects, lights, geometry, acceleration, materials, shaders and
 * modules. The opening call returns bool and the closing one returns nothing. Typed SetParameter
 * overloads set named values. Array values go through InitializeArrayMode, then repeated
 * SetArrayParameter calls, then FinalizeArrayMode.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Dali
{
    public interface IDaliScene : IDisposable
    {
        IntPtr LuxScene { get; }
        void Install();

        bool Render();
        /// <summary>
        /// Three matrix overloads (DoubleMatrix44, Matrix34, Matrix44) apply a transform; only
        /// Matrix34 has an absolute variant, AbsoluteTransform.
        /// </summary>
        void Transform(DoubleMatrix44 m);

        void Transform(Matrix34 m);

        void Transform(Matrix44 m);

        void AbsoluteTransform(Matrix34 m);

        /// <summary>
        /// Translate and Rotate each accept either a Float3 or three separate doubles.
        /// </summary>
        void Translate(Float3 v);

        void Translate(double x, double y, double z);

        void Rotate(Float3 v);

        void Rotate(double x, double y, double z);

        bool GroupBegin(string name, bool install);

        void GroupEnd();

        bool FrameBegin(int frame_number);

        void FrameEnd();

        bool OptionsBegin();

        void OptionsEnd();

        bool CameraBegin(string name);

        bool CameraBegin();

        bool CameraModify(string name);

        void CameraEnd();

        bool ImageBegin();
        void ImageEnd();

        bool OutputBegin(string name, string type, string mode);

        void OutputEnd();

        bool ObjectBegin(string name, bool install);

        bool ObjectModify(string name);

        /// <summary>
        /// Unlike the Begin and Modify calls, which return bool, this lookup returns an
        /// IDaliObject.
        /// </summary>
        IDaliObject ObjectFind(string name);

        void ObjectEnd();

        void ObjectSetFlag(int bit, bool value);

        bool LightBegin(string name, bool install);

        void LightEnd();

        void LightSetGlobalPhotons(int np);

        void LightSetCausticPhotons(int np);

        void LightSetVolumePhotons(int np);

        bool GeometryUse(string name);

        void GeometryEnd();

        bool AccelerationUse(string name);

        void AccelerationEnd();

        bool LightAccelerationUse(string name);

        void LightAccelerationEnd();

        bool CreateInstance(string objname);

        bool MaterialBegin(string name, bool install);

        bool MaterialUse(string name);

        void MaterialEnd();

        /// <summary>
        /// Takes the shader object itself, the same IDaliShader type that ShaderGet returns, under
        /// one DaliShaderType kind.
        /// </summary>
        void MaterialSetShader(DaliShaderType st, IDaliShader shader);

        bool MaterialModify(string name);

        bool ShaderBegin(string name, string shader);

        void ShaderEnd();

        IDaliShader ShaderGet();

        /// <summary>
        /// ShaderPush and ShaderPop form a pair that takes no arguments.
        /// </summary>
        void ShaderPush();

        void ShaderPop();

        bool ModuleBegin(string name);

        void ModuleEnd();

        void AddComment(string str);

        bool SetParameter(string pname, int val);

        bool SetParameter(string pname, bool val);

        bool SetParameter(string pname, float val);

        bool SetParameter(string pname, string val);

        bool SetParameter(string pname, Color3F c);

        bool SetParameter(string pname, Color3 c);

        bool SetParameter(string pname, Double3 c);

        bool SetParameter(string pname, Float3 f);

        bool SetParameter(string pname, Float4 f);

        bool SetParameter(string pname, Matrix34 m);

        bool SetParameter(string pname, Matrix44 m);

        /// <summary>
        /// Besides value types, a named parameter can take an IDaliShader; SetSubshader is a
        /// separate entry point that takes the same pair of arguments.
        /// </summary>
        bool SetParameter(string pname, IDaliShader shader);

        bool SetSubshader(string pname, IDaliShader shader);

        void SetArrayParameter(Float3 f);

        void SetArrayParameter(Color3F c);

        void SetArrayParameter(float f);

        void SetArrayParameter(int i);

        /// <summary>
        /// Returns bool; the SetArrayParameter calls that follow add Float3, Color3F, float or int
        /// elements and take no name of their own.
        /// </summary>
        bool InitializeArrayMode(string pname);

        void FinalizeArrayMode();
    }
}

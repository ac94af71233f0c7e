/*
 * Binds the geometry shader acquired under the name "pointexpansion" and uploads named constant
 * values to it. Setup must run before Apply, because Apply reads the shader that Setup stores.
 * Constants persist across Apply calls, and adding a buffer name again replaces its earlier value.
 */
using System.Collections.Generic;

using SharpDX.Direct3D11;

using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.GeometryExecutors
{
	public class PointExpansionGeometryExecutor : IGeometryExecutor
	{
		readonly Dictionary<string, object> _constants = new Dictionary<string, object>();
		private GeneratedGeometryShader _gs;

		public void AddConstant( string bufferName, object val )
		{
			_constants[bufferName] = val;
		}

		public void Setup( IShaderManager shaderManager )
		{
			_gs = shaderManager.AcquireLocalResourceGeometryShader( "pointexpansion" );
		}

		public void Apply( IDeviceContext deviceContext )
		{
			deviceContext.ImmediateContext.GeometryShader.Set( _gs.Shader );
			_gs.ConstantMap.UploadProvidedConstantsForShader( _constants, Shader.Base.ShaderConstantMap.ShaderTypeEnum.Geometry );
		}
	}
}

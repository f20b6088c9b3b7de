/*
 * Answers debug-info queries for method definitions by looking each method up in an unmanaged
 * symbol reader by its metadata token. It reports sequence-point offsets, whether source info
 * exists, and the earliest source line with its document. The stream and reader are held until
 * Dispose, which releases both and clears the fields. After that, every query throws
 * ObjectDisposedException, as it also does if a null reader was passed in.
 */
using System.Runtime.InteropServices;
using Microsoft.DiaSymReader;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed.DebugInfo;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;

namespace GaltaVan.NetMemProfiler.Core
{
    /// <summary>
    /// Implementation of <see cref="IDebugInfoProvider"/> for legacy PDB files.
    /// </summary>
    internal sealed class LegacyDebugInfoProvider : IDebugInfoProvider, IDisposable
    {
        private Stream stream;
        /// <summary>
        /// Null once disposed or when none was supplied; each query treats null as disposed.
        /// </summary>
        private ISymUnmanagedReader3? reader;

        private readonly PdbInfo pdbInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyDebugInfoProvider"/> class.
        /// </summary>
        /// <param name="stream">The PDB file stream.</param>
        /// <param name="reader">The SymUnmanagedReader.</param>
        /// <param name="pdbInfo">The PdbInfo.</param>
        public LegacyDebugInfoProvider( Stream stream, ISymUnmanagedReader3? reader, PdbInfo pdbInfo )
        {
            this.stream = stream;
            this.reader = reader;
            this.pdbInfo = pdbInfo;
        }

        /// <inheritdoc/>
        public PdbInfo PdbInfo => this.pdbInfo;

        /// <summary>
        /// Releases any unmanaged resources held by this database reader.
        /// </summary>
        public void Dispose()
        {
            // Drops every runtime reference to the COM reader at once rather than waiting for
            // finalization.
            if ( this.reader != null )
                Marshal.FinalReleaseComObject( this.reader );

            this.stream?.Dispose();

            // Clearing both fields makes a repeated Dispose do nothing and makes later queries
            // throw.
            this.stream = null;
            this.reader = null;
        }

        /// <inheritdoc/>
        public IReadOnlyList<int> GetSequencePointOffsets( MethodDefinitionHandle methodDef )
        {
            if ( this.reader == null )
                throw new ObjectDisposedException( "LegacyDebugInfoProvider" );

            // The symbol reader keys methods by metadata token, so the handle is converted first.
            ISymUnmanagedMethod symMethod = this.reader.GetMethod( MetadataTokens.GetToken( methodDef ) );
            if ( symMethod != null )
            {
                return symMethod
                    .GetSequencePoints()
                    .Select( p => p.Offset )
                    .ToList();
            }

            // A method with no symbol entry yields an empty list, never null.
            return ArrayUtilities<int>.Empty;
        }

        /// <inheritdoc/>
        public MethodSourceInfoLocation HasMethodSourceInfo( MethodDefinitionHandle methodDefHandle )
        {
            if ( this.reader == null )
                throw new ObjectDisposedException( "LegacyDebugInfoProvider" );

            ISymUnmanagedMethod symMethod = this.reader.GetMethod( MetadataTokens.GetToken( methodDefHandle ) );


            // A missing method or a null document array makes this comparison false, so the result
            // is None.
            if ( symMethod?.GetDocumentsForMethod()?.Length > 0 )
            {
                if ( !this.pdbInfo.IsLocalSymbols )
                    return MethodSourceInfoLocation.Other;
                else
                    return MethodSourceInfoLocation.Local;
            }

            return MethodSourceInfoLocation.None;
        }

        /// <inheritdoc/>
        public MethodSourceInfo? GetMethodSourceInfo( MethodDefinitionHandle methodDefHandle )
        {
            if ( this.reader == null )
                throw new ObjectDisposedException( "LegacyDebugInfoProvider" );

            ISymUnmanagedMethod symMethod = this.reader.GetMethod( MetadataTokens.GetToken( methodDefHandle ) );


            if ( symMethod != null )
            {
                SymUnmanagedSequencePoint first = default;

                // int.MaxValue marks that no sequence point has been taken yet.
                int minStartLine = int.MaxValue;

                foreach ( var sp in symMethod.GetSequencePoints() )
                {
                    if ( sp.StartLine < minStartLine )
                    {
                        minStartLine = sp.StartLine;
                        first = sp;
                    }
                }

                // Still int.MaxValue when the method has no sequence point below that line.
                if ( minStartLine != int.MaxValue )
                {
                    // A point without a document gives an empty file name rather than failing.
                    string firstFileName = first.Document?.GetName() ?? "";

                    return new MethodSourceInfo( firstFileName, minStartLine,
                        this.pdbInfo.IsLocalSymbols ? MethodSourceInfoLocation.Local : MethodSourceInfoLocation.Other );
                }
            }

            return null;
        }
    }
}

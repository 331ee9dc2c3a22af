/*
 * Contract for one parsed CMS signature or time stamp. It exposes its signers, whether it is a
 * time stamp or detached, and which external files it references. It also gives its global digests
 * and certificates, the firmaContenedor owning it, time-stamp details and its format name.
 * FileData2.searchSign uses getReference and getExternalFileReferences.
 */
using System;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.API_verificacion.Interfaces
{
    public interface ICms
    {
        List<ICmsSigner> getSigners();
        bool isDirectTS();
        bool isTimeStamp();
        bool isNormalSignDetach();
        bool isSignDetach();
        bool hasFileReference();
        bool hasFileReference(String s);
        String getFileReference();
        bool hasPossibleFileReference();

        bool getGlobalMatch();

        NortaRio.BaseDigest getGlobalCmsDigest();

        NortaRio.BaseDigest getGlobalCmsDigestCMP();

        List<BouncyCastle.X509.X509Certificate> getAllInternalX509Recursive();

        List<Org.Melrotor.MisaTo.API_verificacion.Common.FileDigestReference> getExternalFileReferences();

        Org.Melrotor.MisaTo.API_verificacion.Common.firmaContenedor getReference();

        Org.BouncyCastle.Asn1.Tsp.TstInfo getTinfo();

        DateTime getTinfoTime();

        String getFormat();        
    }
}

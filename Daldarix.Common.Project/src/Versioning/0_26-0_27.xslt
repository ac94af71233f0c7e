<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:XsltExtension_0_27" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="0.27". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">0.27</xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- Matrices of nodes are stored by the owner's Guid; joint variants take their position and
       mesh offset from the stored matrix of their joint. -->
  <xsl:template match="*[@Guid]/Matrix">
    <xsl:copy-of select="ext:StoreMatrix(.)"/>
  </xsl:template>

  <xsl:template match="*[JointGuid]/Position">
    <xsl:copy-of select="ext:ResolveJointVariantMatrix(.)"/>
  </xsl:template>

  <xsl:template match="*[JointGuid]/MeshOffset">
    <xsl:copy-of select="ext:ResolveJointVariantMeshOffset(.)"/>
  </xsl:template>
</xsl:stylesheet>

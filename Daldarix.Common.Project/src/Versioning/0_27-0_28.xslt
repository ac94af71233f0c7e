<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_0_28" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="0.28". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">0.28</xsl:attribute>
      <xsl:apply-templates select="//*[@Guid and SpecialType]" mode="store"/>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="*" mode="store">
    <xsl:apply-templates select="ext:StoreJointNodeJointType(.)" mode="stored"/>
  </xsl:template>

  <!-- Store calls only record; nothing of what they return is written. -->
  <xsl:template match="node()" mode="stored"/>

  <!-- A node that names a stored joint gets that joint's type. -->
  <xsl:template match="*[JointGuid = //*[SpecialType]/@Guid]">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
      <xsl:copy-of select="ext:InsertJointNodeJointType(.)"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>

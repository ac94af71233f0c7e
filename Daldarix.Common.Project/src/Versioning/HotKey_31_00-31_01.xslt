<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_31_01" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="31.01". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">31.01</xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- A profile without manipulation commands gets Move, Rotate and Scale. -->
  <xsl:template match="HotKeyProfile">
    <xsl:copy-of select="ext:AddManipulationHotkeys(.)"/>
  </xsl:template>
</xsl:stylesheet>
